/*
 * Declares a single read-only BmwTime as a double.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IBmwTime
	{
		double BmwTime			{ get; }
	}
}
