using System;
using System.Drawing;

using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
	public class Box5240431 : CASSYIO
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

        private class I5240431 : CASSYQuantity, IAutoRange, IRange, IRmsMeasurement, IMeasurement, IOrigin, ICalibration, ITare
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
            public I5240431(CASSYIO input)
                : base(input, Resources.QuantityCurrent, "I")
			{
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 30.0, -30.0, 30.0, 10, 2, Units.Ampere));//0
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10.0, -10.0, 10.0, 5, 2, Units.Ampere));//1
                // The two narrowest ranges use 3 as their sixth argument, while Box524043 uses 2
                // for them.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 3.00, -3.00, 3.00, 1, 3, Units.Ampere));//2
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.00, -1.00, 1.00, 0.5, 3, Units.Ampere));//3
			}
			#endregion
		}

        public Box5240431(CASSY cassy, Int32 ab) : base(cassy, ab, 5240431)
        {
            quantityI = new I5240431(this);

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
        /// Converts only from a Box524043, the counterpart that converts from this box in turn. Any
        /// other input is passed on as null by the cast.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            ConvertAllQuantitiesFrom(invalidInput as Box524043, list);
        }
        #endregion
    }
}
