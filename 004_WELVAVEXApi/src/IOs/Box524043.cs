using System;
using System.Drawing;

using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	public class Box524043 : CASSYIO
    {
        #region Local variables
        private CASSYQuantity	quantityI;
		#endregion

		#region Accessors
		public CASSYQuantity QuantityI { get { return quantityI; } }
        #endregion

        #region Invariance
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.SensorsPocketMobileCollection; } }

        #endregion

        #region Constructor

        private class I524043 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare
        {
            #region Invariance
            public Tare Tare { get { return Tare.ToZero; } }
            /// <summary>
            /// Taring zeroes the reading by offset compensation.
            /// </summary>
            public void DoTare() { DoOffsetCompensation(); }
            #endregion

            public override Boolean IsFastOscilloscopeChannel { get { return true; } }

            #region Constructor
            public I524043(CASSYIO input)
                : base(input, Resources.QuantityCurrent, "I")
			{
                // Ranges run from widest to narrowest, with indices 0 to 3.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 30.0, -30.0, 30.0, 10, 2, Units.Ampere));//0
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10.0, -10.0, 10.0, 5, 2, Units.Ampere));//1
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 3.00, -3.00, 3.00, 1, 2, Units.Ampere));//2
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.00, -1.00, 1.00, 0.5, 2, Units.Ampere));//3
			}
			#endregion
		}

        public Box524043(CASSY cassy, Int32 ab) : base(cassy, ab, 524043)
        {
            quantityI = new I524043(this);

			AddConfiguration(quantityI);
		}

        #endregion

        #region Overrides
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.Two4mmBox);
        }
        #endregion

        #region Drag & drop
        /// <summary>
        /// Converts only from a Box5240431, whose range table differs from this one only in the
        /// sixth argument of the two narrowest ranges. Any other input is passed on as null by the
        /// cast.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            ConvertAllQuantitiesFrom(invalidInput as Box5240431, list);
        }
        #endregion
    }
}
