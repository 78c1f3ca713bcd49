/*
 * Declares switching the RMS display on or off with one flag.
 */
namespace WELVAVEX.Api
{
	public interface IDisplayRms
	{
		void DisplayRms(bool onOff);
	}
}
