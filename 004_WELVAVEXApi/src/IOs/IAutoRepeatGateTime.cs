/*
 * Declares a single settable AutoRepeat flag for a gate time.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IAutoRepeatGateTime
	{
		bool AutoRepeat			{ get; set; }
	}
}
