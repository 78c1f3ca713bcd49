/*
 * Defines a box with magnetic flux B, three pressure quantities and a volume flux dV. In Labm mode
 * it also has a volume V that integrates dV. The three pressure quantities form the list that
 * SensorQuantities exposes, while B and dV are configured on their own. V exists only in Labm
 * mode: the labm constructor flag or ConvertQuantitiesToLabm creates it and registers it together
 * with dV, and the LabX conversion hooks remove it and clear the field. ConvertFrom maps
 * quantities from several other box types onto B, dV and the pressure quantities.
 */
using System;
using WELVAVEX.Communication;

namespace WELVAVEX.Api.IOs
{
    public class Box524038 : CASSYIO, ISensorQuantities
    {
        #region fields

        private CASSYQuantity quantityB;
        private CASSYQuantity quantityP2000;
        private CASSYQuantity quantityP70;
        private CASSYQuantity quantityP1500;
        private CASSYQuantity quantityDV;
        /// <summary>
        /// Null unless the box is in Labm mode, in which case QuantityV also returns null.
        /// </summary>
        private CASSYQuantity quantityV;
        /// <summary>
        /// Holds only the three pressure quantities, in the order 2000, 70, 1500. B, dV and V are
        /// not part of it.
        /// </summary>
        private SensorQuantities sensorQuantities = new SensorQuantities();

        #endregion
        #region properties

        public CASSYQuantity QuantityB { get { return quantityB; } }
        public CASSYQuantity QuantityP2000 { get { return quantityP2000; } }
        public CASSYQuantity QuantityP70 { get { return quantityP70; } }
        public CASSYQuantity QuantityP1500 { get { return quantityP1500; } }
        public CASSYQuantity QuantityDV { get { return quantityDV; } }
        public CASSYQuantity QuantityV { get { return quantityV; } }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
        { get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities); } }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        { get { return SensorsPocketMobileCollection; } }

        #endregion
        #region constructors

        /// <summary>
        /// Passes labm as false, so V is not created and QuantityV stays null.
        /// </summary>
        public Box524038(CASSY cassy, int ab) : this(cassy, ab, false) {}
        public Box524038(CASSY cassy, int ab, bool labm) : base(cassy, ab, 524038)
        {
            quantityB = new B524038(this);
            sensorQuantities.Add(quantityP2000 = new p524038_2000(this));
            sensorQuantities.Add(quantityP70 = new p524038_70(this));
            sensorQuantities.Add(quantityP1500 = new p524038_1500(this));
            // dV must exist before V is built, because V takes dV as its source quantity.
            quantityDV = new dV524038(this);
            if (labm) quantityV = new V524038(quantityDV);
            AddConfiguration(quantityB);
            AddConfiguration(quantityP2000);
            AddConfiguration(quantityP70);
            AddConfiguration(quantityP1500);
            AddConfiguration(quantityDV);
            // In Labm mode dV is registered twice: once alone above, and here paired with V.
            if (labm) AddConfiguration(quantityDV, quantityV);
        }

        #endregion
        #region methods

        /// <summary>
        /// Creates a fresh V on dV and registers the pair each time it is called. It always returns
        /// true.
        /// </summary>
        public override bool ConvertQuantitiesToLabm()
        {
            quantityV = new V524038(quantityDV);
            AddConfiguration(quantityDV, quantityV);
            return true;
        }

        /// <summary>
        /// V is removed before the base conversion runs, and the field is cleared only after
        /// base.EndConvertToLabX. This keeps the field pointing at V for the whole conversion.
        /// </summary>
        protected override void BeginConvertToLabX() { RemoveQuantity(quantityV); }
        protected override void EndConvertToLabX() { base.EndConvertToLabX(); quantityV = null; }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DinBox);
        }

		/// <summary>
		/// Quantities from Box5240381 and Box524436 reach B only if they are selected; if both are
		/// selected, both are converted onto B in turn. For Box524436 each converted quantity adds
		/// 2 to the RangeIndex of B. If Convert leaves index 0, it becomes 2, the Box1V with SD0
		/// range. With both selected, the index rises by 4 in total.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box5240381 b5240381 = invalidInput as Box5240381;
			if (b5240381 != null)
			{
				if (b5240381.QuantityBA.Selected) list.Convert(b5240381.QuantityBA, QuantityB);
				if (b5240381.QuantityBT.Selected) list.Convert(b5240381.QuantityBT, QuantityB);
			}
			Box5240382 b5240382 = invalidInput as Box5240382;
			if (b5240382 != null) { list.Convert(b5240382.QuantityB, QuantityB); }
			Box524436 b524436 = invalidInput as Box524436;
			if (b524436 != null)
			{
                if (b524436.QuantityBA.Selected) { list.Convert(b524436.QuantityBA, QuantityB); QuantityB.RangeIndex += 2; }
                if (b524436.QuantityBT.Selected) { list.Convert(b524436.QuantityBT, QuantityB); QuantityB.RangeIndex += 2; }
			}
			// The remaining boxes each map one quantity directly: Box524056 onto dV, and
			// Box524064, Box524065 and Box524066 onto the 2000, 1500 and 70 hPa pressure
			// quantities.
			Box524056 b524056 = invalidInput as Box524056;
			if (b524056 != null) { list.Convert(b524056.QuantityDV, QuantityDV); }
			Box524064 b524064 = invalidInput as Box524064;
			if (b524064 != null) { list.Convert(b524064.QuantityP, QuantityP2000); }
			Box524065 b524065 = invalidInput as Box524065;
			if (b524065 != null) { list.Convert(b524065.QuantityP, QuantityP1500); }
			Box524066 b524066 = invalidInput as Box524066;
			if (b524066 != null) { list.Convert(b524066.QuantityP, QuantityP70); }
		}

        #endregion
        #region subclasses

		/// <summary>
		/// B, all three pressure quantities and dV follow the same pattern: the box LED triggers
		/// DoSD10Toggle, and taring to zero goes through DoSD2Compensation.
		/// </summary>
		private class B524038 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, IBoxLed, ITare
		{
			public void DoBoxLed() { DoSD10Toggle(); }
			public Tare Tare { get { return Tare.ToZero; } }
			public void DoTare() { DoSD2Compensation(); }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public B524038(CASSYIO input) : base(input, Properties.Resources.QuantityMagneticFlux, "B")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, -1, 1, 0.5, 3, Units.Tesla));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 1000, -300, 300, 100, 1, Units.Milli + Units.Tesla));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 100, -100, 100, 50, 1, Units.Milli + Units.Tesla));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 100, -30, 30, 10, 2, Units.Milli + Units.Tesla));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10, -10, 10, 5, 2, Units.Milli + Units.Tesla));
				// Starts on the third range, the Box1V with SD0 entry, instead of the first.
				RangeIndex = 2;
			}
		}

		private class p524038_2000 : CASSYQuantity, IAutoRange, IRange, IMeasurement, IOrigin, ICalibration, IBoxLed, ITare
		{
			public void DoBoxLed() { DoSD10Toggle(); }
			public Tare Tare { get { return Tare.ToZero; } }
			public void DoTare() { DoSD2Compensation(); }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public p524038_2000(CASSYIO input) : base(input, Properties.Resources.QuantityRelativePressure, "p", "2000 hPa")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 2000, -2000, 2000, 1000, 0, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 2000, -600, 600, 200, 0, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 200, -200, 200, 100, 1, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 200, -60, 60, 20, 1, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 20, -20, 20, 10, 2, Units.Hecto + Units.Pascal));
			}
		}

		private class p524038_70 : CASSYQuantity, IAutoRange, IRange, IMeasurement, IOrigin, ICalibration, IBoxLed, ITare
		{
			public void DoBoxLed() { DoSD10Toggle(); }
			public Tare Tare { get { return Tare.ToZero; } }
			public void DoTare() { DoSD2Compensation(); }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public p524038_70(CASSYIO input) : base(input, Properties.Resources.QuantityRelativePressure, "p", "70 hPa")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 70, -70, 70, 25, 1, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 70, -21, 21, 10, 2, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 7, -7, 7, 2.5, 2, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 7, -2.1, 2.1, 1, 3, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 0.7, -0.7, 0.7, 0.25, 3, Units.Hecto + Units.Pascal));
			}
		}

		/// <summary>
		/// Unlike the two relative-pressure quantities, this one does not implement IOrigin, and
		/// all its ranges start at 0.
		/// </summary>
		private class p524038_1500 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration, IBoxLed, ITare
		{
			public void DoBoxLed() { DoSD10Toggle(); }
			public Tare Tare { get { return Tare.ToZero; } }
			public void DoTare() { DoSD2Compensation(); }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public p524038_1500(CASSYIO input) : base(input, Properties.Resources.QuantityAbsolutePressure, "p")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1500, 0, 1500, 500, 0, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 1500, 0, 450, 100, 1, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 150, 0, 150, 50, 1, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 150, 0, 45, 10, 2, Units.Hecto + Units.Pascal));
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 15, 0, 15, 5, 2, Units.Hecto + Units.Pascal));
			}
            /// <summary>
            /// Negative input is clamped to 0 before the base conversion, so this pressure never
            /// comes out below the base result for zero.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue) { return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue); }
        }

		private class dV524038 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration, IBoxLed, ITare
		{
			public void DoBoxLed() { DoSD10Toggle(); }
			public Tare Tare { get { return Tare.ToZero; } }
			public void DoTare() { DoSD2Compensation(); }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public dV524038(CASSYIO input) : base(input, Properties.Resources.QuantityVolumeFlux, "dV")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1, -14, 14, 5, 1, Units.LiterPerSecond));
			}
			/// <summary>
			/// Non-linear curve with an inverted sign, where an xValue of 0 stays 0. For an xValue
			/// of -0.1, 43.3·0.1 = 4.33, the exponent is 0.8 - 4.33^0.4/50 ≈ 0.764, and the result
			/// is about 0.9991·3.064 ≈ 3.06. For +0.1 the same magnitude is scaled by -0.97, giving
			/// about -2.97. Because the two branches use different factors, equal and opposite
			/// inputs do not give exactly opposite outputs.
			/// </summary>
			protected override double GetSensorBoxValue(double xValue, double yValue)
			{
                if (xValue < 0) xValue = +0.9991 * Math.Pow(-43.3 * xValue, 0.8 - Math.Pow(-43.3 * xValue, 0.4) / 50);
				else if (xValue > 0) xValue = -0.97	* Math.Pow(+43.3 * xValue, 0.8 - Math.Pow(+43.3 * xValue, 0.4) / 50);
				return xValue;
			}
		}

		/// <summary>
		/// Integrates its source quantity instead of reading the box directly. Its two ranges carry
		/// CASSYRanges.Unchanged, and it is built only in Labm mode.
		/// </summary>
		private class V524038 : CASSYIntegrationQuantity, IRange, IOrigin
		{
			public V524038(CASSYQuantity sourceQuantity) : base(sourceQuantity, Properties.Resources.QuantityVolume, "V")
			{
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 10, 5, 1, Units.Liter));
				Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -5, 5, 1, 1, Units.Liter));
			}
		}

        #endregion
    }
}
