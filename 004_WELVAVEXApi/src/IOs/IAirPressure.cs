/*
 * Declares a persistent, settable air pressure with a high-resolution option and a change event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IAirPressure : IPersistent
	{
		bool HighRes			{ get; set; }
		int HighResTime			{ get; }

		double AirPressure		{ get; set; }

		event EventHandler AirPressureChanged;
	}
}
