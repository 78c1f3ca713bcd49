/*
 * Declares whether user control is allowed, the ICcMachine in use, and the current CcError.
 */
namespace WELVAVEX.Api.IOs
{
	public interface ICcIO
	{
		bool IsUserControlAllowed		{ get; }
		ICcMachine Machine				{ get; }
		CcError CcError					{ get; }
	}
}
