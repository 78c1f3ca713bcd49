/*
 * Declares a settable line count and a read-only Closed flag.
 */
namespace WELVAVEX.Api
{
	public interface ILineCounter 
	{
		int LineCounter					{ get; set; }
		bool Closed						{ get; }
	}
}
