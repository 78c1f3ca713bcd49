/*
 * Declares a single DoBoxLed operation that takes no parameters.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IBoxLed
	{
		void DoBoxLed();
	}
}
