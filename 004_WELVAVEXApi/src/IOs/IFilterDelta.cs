/*
 * Declares persistent input inversion, filtering, a delta and a Measurement with its change event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface IFilterDelta : IPersistent
	{
		bool InvertInput			{ get; set; }
		bool Filter					{ get; set; }
		double Delta				{ get; set; }
		Measurement Measurement		{ get; set; }

		event EventHandler MeasurementChanged;
	}
}
