/*
 * Extends IClock with a calibration date and shifting the clock by a TimeSpan.
 */
using System;

namespace WELVAVEX.Api
{
	public interface IPreciseClock : IClock
	{
		DateTime CalibrationDateTime	{ get; set; }

		void Shift(TimeSpan offset);
	}
}
