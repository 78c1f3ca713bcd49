using System.Globalization;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	public partial class Box524045
	{
		private partial class T524045
		{
			/// <summary>
			/// Temperature at one of the two thermocouple sockets: socket 0 or 1 is ORed into the
			/// range code (code 2 is the difference of dT524045), and code 3 reads the thermistor of
			/// the reference junction. An offset of InKelvin gives the Kelvin quantity.
			/// </summary>
			public T524045(CASSYIO input, double offset, int socket)
				: base(input, Resources.QuantityTemperature, (offset == InCelsius ? "&J" : "T") + (socket + 1).ToString(CultureInfo.InvariantCulture))
			{
				this.offset = offset;
				CASSYRanges range = CASSYRanges.Box1V | (CASSYRanges)socket;
				CASSYRanges reference = CASSYRanges.Box1V | CASSYRanges.SD10;
				// The Celsius and Kelvin lists keep the same order, so one index picks matching
				// ranges in both.
				if (offset == InCelsius)
				{
					Ranges.Add(new CASSYRange(range, reference, 204.73, -200, 50, 50, 1, Units.DegreeCelsius));
					Ranges.Add(new CASSYRange(range, reference, 204.73, -20, 120, 50, 1, Units.DegreeCelsius));
					Ranges.Add(new CASSYRange(range, reference, 204.73, -100, 200, 100, 1, Units.DegreeCelsius));
					Ranges.Add(new CASSYRange(range, reference, 204.73, 0, 1200, 500, 0, Units.DegreeCelsius));
				}
				else
				{
					Ranges.Add(new CASSYRange(range, reference, 204.73, 70, 320, 50, 1, Units.Kelvin));
					Ranges.Add(new CASSYRange(range, reference, 204.73, 250, 400, 50, 1, Units.Kelvin));
					Ranges.Add(new CASSYRange(range, reference, 204.73, 170, 470, 100, 1, Units.Kelvin));
					Ranges.Add(new CASSYRange(range, reference, 204.73, 270, 1500, 500, 0, Units.Kelvin));
				}
				RangeIndex = 1;
				Measurement = Measurement.Mean;
			}
		}
	}
}
