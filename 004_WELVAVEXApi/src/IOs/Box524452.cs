/*
 * Provides a pH sensor box with a pH value and a voltage U, each in its own configuration and both
 * averaged by default. pH overrides the calibration type with pHFactor, and the oscilloscope
 * default interval is fixed at 1.0. ConvertFrom carries pH over from four older box types, and U
 * from the three that offer it.
 */
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524452 : CASSYIO
	{
		private CASSYQuantity quantityPH;
		private CASSYQuantity quantityU;

		public CASSYQuantity QuantityPH
		{
			get
			{
				return quantityPH;
			}
		}

		public CASSYQuantity QuantityU
		{
			get
			{
				return quantityU;
			}
		}

		public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.Mobile2); } }

		internal override double DefaultOscilloscopeInterval
		{
			get
			{
				return 1.0;
			}
		}

		public Box524452(CASSY cassy, int ab) :
			base(cassy, ab, 524452)
		{
			quantityPH = new PH524452(this);
			quantityU = new U524452(this);

			AddConfiguration(new CASSYQuantity[] { quantityPH });
			AddConfiguration(new CASSYQuantity[] { quantityU });
		}

		internal override Rectangle DrawGraphic(BoxGraphics g)
		{
			return g.DrawStandardBox(this, Boxes.DefaultSensorM);
		}

		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524035 box35 = invalidInput as Box524035;
			Box524067 box67 = invalidInput as Box524067;
			Box5240672 box672 = invalidInput as Box5240672;
			Box52818 box818 = invalidInput as Box52818;

			if (box35 != null)
			{ // Boxsensor 524 035
				// Box524035 supplies only its QuantityPH20, so no voltage is carried over from it.
				list.Convert(box35.QuantityPH20, QuantityPH);
			}
			if (box67 != null)
			{ // Boxsensor 524 067
				list.Convert(box67.QuantityPH, QuantityPH);
				list.Convert(box67.QuantityU, QuantityU);
			}
			if (box672 != null)
			{ // Boxsensor 524 067.2
				list.Convert(box672.QuantityPH, QuantityPH);
				list.Convert(box672.QuantityU, QuantityU);
			}
			if (box818 != null)
			{ // Boxsensor 524 818
				list.Convert(box818.QuantityPH, QuantityPH);
				list.Convert(box818.QuantityU, QuantityU);
			}
		}

		private class PH524452 : CASSYQuantity, IMeasurement, ICalibration
		{
			/// <summary>
			/// Both quantities read their calibration through ReadSensorMCalibration; only pH
			/// changes the calibration type.
			/// </summary>
			internal override CalibrationType CalibrationType { get { return WELVAVEX.Api.CalibrationType.pHFactor; } }

			public PH524452(CASSYIO input) :
				base(input, Properties.Resources.QuantityPHValue, "pH")
			{
				// A single 0..14 range, so pH never switches range; U likewise has a single -2..2
				// V range.
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65, -20.42, 0, 14, 7, 2, Units.None));
				Measurement = Measurement.Mean;
				ReadCalibration();
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}
		}

		private class U524452 : CASSYQuantity, IMeasurement, ICalibration
		{
			public U524452(CASSYIO input) :
				base(input, Properties.Resources.QuantityVoltage, "U")
			{
				Ranges.Add(new CASSYRange (CASSYRanges.MiniDin1V65, 1.208, -2, 2, 7, 2, Units.Volt));
				Measurement = Measurement.Mean;
				ReadCalibration();
			}

			internal override void ReadCalibration()
			{
				ReadSensorMCalibration();
			}
		}
	}
}
