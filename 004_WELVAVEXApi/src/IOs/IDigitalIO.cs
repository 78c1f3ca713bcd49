/*
 * Declares a digital input word and a settable output word with access to single bits, counters
 * for each bit, counter and stepper delays, a physical position, a settable position, and a move
 * by a relative Point.
 */
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public interface IDigitalIO
	{
		int DigInput					{ get; }
		int DigOutput					{ get; set; }
		int CounterDelay				{ get; set; }
		int StepperDelay				{ get; set; }
		Point PhysPosition				{ get; }
		Point Position					{ get; set; }

		bool GetBitInput(int bit);
		bool GetBitOutput(int bit);
		void SetBitOutput(int bit, bool value);
		int GetCounter(int bit);
		void SetCounter(int bit, int value);
		void MoveToRelativePosition(Point relPos);
	}
}
