/*
 * Declares resetting a scale, with a flag for the xy axes.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IChannelsAutoRange
	{
		void ResetScale(bool xyAxes);
	}
}
