/*
 * Declares computing a parity string for a message and exposes LastMessage.
 */
namespace WELVAVEX.Api.IOs
{
	public interface ILinParityCalculator
	{
		string LastMessage			{ get; }

		string CalcParity(string message);
	}
}
