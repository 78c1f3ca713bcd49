/*
 * Defines a box with two magnetic flux quantities, tangential BT and axial BA. Both come from one
 * class whose axial flag chooses the SD flag mixed into every range. Both quantities go into the
 * SensorQuantities list and are registered as separate configurations. ConvertFrom maps flux
 * quantities from related boxes onto BT or BA.
 */
using System;
using WELVAVEX.Communication;

namespace WELVAVEX.Api.IOs
{
    public class Box5240381 : CASSYIO
    {
        #region fields

        private CASSYQuantity quantityBT;
        private CASSYQuantity quantityBA;
        /// <summary>
        /// Holds BT then BA. SensorQuantities wraps it read-only on each call.
        /// </summary>
        private SensorQuantities sensorQuantities = new SensorQuantities();

        #endregion
        #region properties

        public CASSYQuantity QuantityBT { get { return quantityBT; } }
        public CASSYQuantity QuantityBA { get { return quantityBA; } }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
        { get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities); } }

        /// <summary>
        /// Built from the shared sensor list together with CASSYTypes.UmiP, whereas the other boxes
        /// return the shared list unchanged.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        { get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); } }

        #endregion
        #region constructors

        public Box5240381(CASSY cassy, int ab) : base(cassy, ab, 5240381)
        {
            sensorQuantities.Add(quantityBT = new B5240381(this, false));
            sensorQuantities.Add(quantityBA = new B5240381(this, true));
            AddConfiguration(quantityBT);
            AddConfiguration(quantityBA);
        }

        #endregion
        #region methods

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

		/// <summary>
		/// The single B of Box524038 goes to BT, and the one from Box5240382 goes to BA. Box524436
		/// fills both, and each RangeIndex is then raised by 2. If Convert leaves index 0, it
		/// becomes 2, the Box0V1 range.
		/// </summary>
		internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
		{
			Box524038 b524038 = invalidInput as Box524038;
			if (b524038 != null) { list.Convert(b524038.QuantityB, QuantityBT); }
			Box5240382 b5240382 = invalidInput as Box5240382;
			if (b5240382 != null) { list.Convert(b5240382.QuantityB, QuantityBA); }
			Box524436 b524436 = invalidInput as Box524436;
            if (b524436 != null) {
                list.Convert(b524436.QuantityBT, QuantityBT); list.Convert(b524436.QuantityBA, QuantityBA);
                QuantityBT.RangeIndex += 2; QuantityBA.RangeIndex += 2;
            }
        }

        #endregion
        #region subclasses

		private class B5240381 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare
		{
            public Tare Tare { get { return Tare.ToZero; } }
            /// <summary>
            /// Unlike the SD2-based taring in Box524038, this compensates through DoDacCompensation
            /// with a fixed argument of 47.
            /// </summary>
            public void DoTare() { DoDacCompensation(47); }
			public override bool MeasurementOriginOfInput { get { return true; } }
			public override bool IsFastOscilloscopeChannel { get { return true; } }
			public B5240381(CASSYIO input, bool axial) : base(input, Properties.Resources.QuantityMagneticFlux, "B", axial ? "axial" : "tang.")
			{
                // The axial flag selects SD2 and the tangential flag selects SD1. The five ranges
                // then differ only in the Box flag and in the limits passed, from -1000/1000 down
                // to -10/10 millitesla.
                CASSYRanges cr = axial ? CASSYRanges.SD2 : CASSYRanges.SD1;
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | cr, 1000, -1000, 1000, 500, 0, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | cr, 1000, -300, 300, 100, 1, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | cr, 1000, -100, 100, 50, 1, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | cr, 1000, -30, 30, 10, 2, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | cr, 1000, -10, 10, 5, 2, Units.Milli + Units.Tesla));
			}
		}
        #endregion
    }
}
