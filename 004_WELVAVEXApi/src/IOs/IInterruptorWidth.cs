/*
 * Declares a single persistent, settable interruptor width.
 */
namespace WELVAVEX.Api.IOs
{
	public interface IInterruptorWidth : IPersistent
	{
		double InterruptorWidth		{ get; set; }
	}
}
