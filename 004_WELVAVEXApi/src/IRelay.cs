/*
 * Declares a single settable Relay flag.
 */
namespace WELVAVEX.Api
{
	public interface IRelay
	{
		bool Relay						{ get; set; }
	}
}
