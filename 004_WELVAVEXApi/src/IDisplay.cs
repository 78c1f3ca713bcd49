/*
 * Declares writing display text for a channel of input ab, together with an over-range flag.
 */
namespace WELVAVEX.Api
{
	public interface IDisplay
    {
		void SetDisplay(int ab, int channel, bool overRange, string display);
	}
}
