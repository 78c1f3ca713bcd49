/*
 * Declares one read-only flag for whether the trigger is active.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IDigitalTriggerQuantity
	{
		bool IsTriggerActive		{ get; }
	}
}
