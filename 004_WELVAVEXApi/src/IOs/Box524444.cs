/*
 * Provides an illuminance sensor box with one quantity E, which autoranges over seven ranges from
 * 0..100 klx down to 0..100 lx. Readings come from the base measurement with negative raw values
 * treated as zero, then pass a software underrange check. ConvertFrom carries the lux quantity
 * over from a Box524051 setup.
 */
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524444 : CASSYIO
	{
		private CASSYQuantity quantityLux;

		public CASSYQuantity QuantityLux
		{
			get
			{
				return quantityLux;
			}
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.Mobile2); } }

		public Box524444(CASSY cassy, int ab) :
			base(cassy, ab, 524444)
		{
			quantityLux = new E524444(this);

			AddConfiguration(new CASSYQuantity[] { quantityLux });
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorM);
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524051 box = invalidInput as Box524051;

			if (box != null)
			{ // Boxsensor 524 051
				list.Convert(box.QuantityLux, QuantityLux);
			}
		}

		private class E524444 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
		{
			public override bool IsFastOscilloscopeChannel { get { return true; } }

			public E524444(CASSYIO input) : base(input, Properties.Resources.QuantityIlluminance, "E")
			{
				// Ranges come in pairs with the same bits and factor that differ only in span, for
				// example 0..100 and 0..30 klx. The last range uses SD10 on its own.
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536, 100.0 / 3.0, 0, 100, 50, 1, Units.Kilo + Units.Lux));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536, 100.0 / 3.0, 0, 30, 10, 1, Units.Kilo + Units.Lux));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD0, 10.0 / 3.0, 0, 10, 5, 2, Units.Kilo + Units.Lux));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD0, 10.0 / 3.0, 0, 3, 1, 2, Units.Kilo + Units.Lux));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD1, 1000.0 / 3.0, 0, 1000, 500, 0, Units.Lux));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD1, 1000.0 / 3.0, 0, 300, 100, 0, Units.Lux));
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin3V3Pca9536 | CASSYRanges.SD10, 100.0 / 3.0, 0, 100, 50, 1, Units.Lux));
				// Starts on the third range, 0..10 klx.
				RangeIndex = 2;
				Measurement = Measurement.Mean;
				ReadCalibration();
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}

			protected override double GetSensorBoxValue(double xValue, double yValue)
			{
				// A negative raw value is converted as if it were zero.
				return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
			}

			internal override void SetMeasuredValue()
			{
				base.SetMeasuredValue();
				SetSoftwareUnderRange();
			}
		}
	}
}
