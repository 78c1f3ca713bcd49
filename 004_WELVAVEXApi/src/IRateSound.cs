/*
 * Declares switching the source rate sound for input ab.
 */
namespace WELVAVEX.Api
{
	public interface IRateSound
	{
		void SetSourceRateSound(int ab, bool value);
	}
}
