/*
 * Declares two read-only integers, DemoCounter and IncrementedDemoCounter.
 */
namespace WELVAVEX.Api
{
	public interface IDemoCounter
	{
		int DemoCounter					{ get; }
		int IncrementedDemoCounter		{ get; }
	}
}
