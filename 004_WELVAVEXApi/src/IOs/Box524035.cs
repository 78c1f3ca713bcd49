/*
 * Defines a sensor box that offers four pH quantities and one potential quantity U, all read from
 * the same input. The constructor builds every quantity and puts the four pH variants into the
 * list that SensorQuantities exposes. It registers all five through AddConfiguration, but U is
 * kept out of that list. The pH variants take their range, calibration and measurement settings
 * from one shared base class and differ only in the linear slope applied in GetSensorBoxValue.
 * ConvertFrom maps the pH quantity of several other box types onto the 20 °C variant, and
 * DrawGraphic draws the box with a single socket.
 */
using System;
using WELVAVEX.Communication;

namespace WELVAVEX.Api.IOs
{
	public class Box524035 : CASSYIO, ISensorQuantities
	{
		#region fields

		private CASSYQuantity quantityPH20;
		private CASSYQuantity quantityPH25;
		private CASSYQuantity quantityPH30;
		private CASSYQuantity quantityPH50;
		private CASSYQuantity quantityU;
		/// <summary>
		/// Holds only the four pH variants. quantityU is never added, so SensorQuantities reports
		/// four entries.
		/// </summary>
		private SensorQuantities sensorQuantities = new SensorQuantities();

		#endregion
		#region properties

		public CASSYQuantity QuantityPH20 { get { return quantityPH20; } }
		public CASSYQuantity QuantityPH25 { get { return quantityPH25; } }
		public CASSYQuantity QuantityPH30 { get { return quantityPH30; } }
		public CASSYQuantity QuantityPH50 { get { return quantityPH50; } }
		public CASSYQuantity QuantityU { get { return quantityU; } }

		/// <summary>
		/// Returns a new read-only wrapper on every call, so callers can read the list but cannot
		/// add or remove entries through it.
		/// </summary>
		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
		{ get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities); } }

		public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
		{ get { return SensorsPocketMobileCollection; } }

		#endregion
		#region constructors

		public Box524035(CASSY cassy, int ab) : base(cassy, ab, 524035)
		{
			// Each assignment inside Add stores the quantity in its field and in the list at once.
			// The list order 20, 25, 30, 50 is the order SensorQuantities reports.
			sensorQuantities.Add(quantityPH20 = new pH524035_20(this));
			sensorQuantities.Add(quantityPH25 = new pH524035_25(this));
			sensorQuantities.Add(quantityPH30 = new pH524035_30(this));
			sensorQuantities.Add(quantityPH50 = new pH524035_50(this));
			quantityU = new U524035(this);
			AddConfiguration(quantityPH20);
			AddConfiguration(quantityPH25);
			AddConfiguration(quantityPH30);
			AddConfiguration(quantityPH50);
			AddConfiguration(quantityU);
		}

		#endregion
		#region methods

		/// <summary>
		/// The socket is drawn as active whenever at least one quantity of this box is selected.
		/// The returned rectangle is the small box that was drawn.
		/// </summary>
		internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
		{
			g.DrawBox(g.SmallBox, SensorBoxValid);
			g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
			g.DrawSocket(g.SocketU, Sockets.PH, SelectedQuantities.Count > 0);
			return g.SmallBox;
		}

		/// <summary>
		/// Each as-cast yields null unless invalidInput is of that type, so only the matching
		/// branches run. Every matching source pH quantity lands on the 20 °C variant and never on
		/// the 25, 30 or 50 °C ones.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524067 b524067 = invalidInput as Box524067;
			if (b524067 != null) { list.Convert(b524067.QuantityPH, QuantityPH20); }
			Box5240672 b5240672 = invalidInput as Box5240672;
			if (b5240672 != null) { list.Convert(b5240672.QuantityPH, QuantityPH20); }
			Box524452 b524452 = invalidInput as Box524452;
			if (b524452 != null) { list.Convert(b524452.QuantityPH, QuantityPH20); }
			Box52818 b52818 = invalidInput as Box52818;
			if (b52818 != null) { list.Convert(b52818.QuantityPH, QuantityPH20); }
		}

		#endregion
		#region subclasses

		/// <summary>
		/// Shared base of the four pH variants: one range, Mean measurement and pH-factor
		/// calibration. The subclasses supply only the conversion slope.
		/// </summary>
		private class pH524035 : CASSYQuantity, IMeasurement, ICalibration
		{
			internal override CalibrationType CalibrationType { get { return CalibrationType.pHFactor;	} }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public pH524035(CASSYIO input, string comment) : base(input, Properties.Resources.QuantityPHValue, "pH", comment)
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, 0, 14, 7, 2, Units.None));
				Measurement = Measurement.Mean;
			}
		}

		private class pH524035_20 : pH524035
		{
			public pH524035_20(CASSYIO input) : base(input, "20 °C") {}
			/// <summary>
			/// Linear curve around 7: an xValue of 0 gives 7, 0.1 gives 7 - 1.7192 = 5.2808, and a
			/// negative xValue raises the result above 7.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue) { return 7 - 17.192 * xValue; }
		}

		private class pH524035_25 : pH524035
		{
			public pH524035_25(CASSYIO input) : base(input, "25 °C") { }
			/// <summary>
			/// Same form with a smaller slope: an xValue of 0.1 gives 7 - 1.6904 = 5.3096.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue) { return 7 - 16.904 * xValue; }
		}

		private class pH524035_30 : pH524035
		{
			public pH524035_30(CASSYIO input) : base(input, "30 °C") { }
			/// <summary>
			/// An xValue of 0.1 gives 7 - 1.6625 = 5.3375.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue) { return 7 - 16.625 * xValue; }
		}

		private class pH524035_50 : pH524035
		{
			public pH524035_50(CASSYIO input) : base(input, "50 °C") { }
			/// <summary>
			/// An xValue of 0.1 gives 7 - 1.5596 = 5.4404. This variant has the smallest slope of
			/// the four, so the same input lands closest to 7.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue) { return 7 - 15.596 * xValue; }
		}

		/// <summary>
		/// There is no GetSensorBoxValue override here, so the base conversion applies to U. Its
		/// single range is in millivolts.
		/// </summary>
		private class U524035 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
		{
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public U524035(CASSYIO input) : base(input, Properties.Resources.QuantityPotential, "U")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1000, -1000, 1000, 500, 0, Units.Milli + Units.Volt));
			}
		}

		#endregion
	}
}
