/*
 * Declares a single LogOff operation that takes no parameters.
 */
namespace WELVAVEX.Api
{
	public interface ILogOff
	{
		void LogOff();
	}
}
