/*
 * Declares a battery percentage and a ConfigChanged event.
 */
using System;

namespace WELVAVEX.Api
{
	public interface IBattery
	{
		int BatteryPercent				{ get; }

		event EventHandler ConfigChanged;
	}
}
