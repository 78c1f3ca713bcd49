/*
 * Declares computing a CRC string for a message and exposes LastMessage.
 */
namespace WELVAVEX.Api.IOs
{
	public interface ICanCrcCalculator
	{
		string LastMessage				{ get; }

		string CalcCrc(string message);
	}
}
