/*
 * Declares a single settable gate time as a double.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IGateTime 
	{
		double GateTime				{ get; set; }
	}
}
