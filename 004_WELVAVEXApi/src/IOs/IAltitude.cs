/*
 * Declares a persistent, settable altitude with a high-resolution option and a change event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IAltitude : IPersistent
	{
		bool HighRes			{ get; set; }
		int HighResTime			{ get; }

		double Altitude			{ get; set; }

		event EventHandler AltitudeChanged;
	}
}
