/*
 * Declares a calibration's range and measured value, a settable factor and offset with their
 * defaults, and ValueChanged.
 */
using System;

namespace WELVAVEX.Api.IOs
{
	public interface ICalibration
	{
		CASSYRange Range				{ get; }
		double MeasuredValue			{ get; }

		double Factor					{ get; set; }
		double Offset					{ get; set; }
		double DefaultFactor			{ get; }
		double DefaultOffset			{ get; }

		event EventHandler ValueChanged;
	}
}
