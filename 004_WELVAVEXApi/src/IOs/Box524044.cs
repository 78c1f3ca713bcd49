/*
 * Exposes a temperature sensor box as two quantities of one class, one in °C and one in K. They
 * differ only by the offset added after the thermistor conversion of the raw input. Each has a
 * single range, and the box uses a one-second default oscilloscope interval. ConvertFrom carries
 * settings over from several other temperature boxes, but only from sources set to range index 1.
 */
using System;
using System.Drawing;

using WELVAVEX.Api.IOs;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box524044 : CASSYIO
    {
        #region Local variables
        private CASSYQuantity quantityTC;
        private CASSYQuantity quantityTK;
        /// <summary>
        /// The Kelvin quantity adds 273.15 to the Celsius value.
        /// </summary>
        private const Double InCelsius = 0.0, InKelvin = 273.15;
        #endregion

        #region Accessors
        public CASSYQuantity QuantityTC { get { return quantityTC; } }
        public CASSYQuantity QuantityTK { get { return quantityTK; } }
        #endregion

        #region Invariance
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.SensorsPocketMobileUmisCollection; } }

        internal override double DefaultOscilloscopeInterval { get { return 1.0; } }

        #endregion

        #region Constructor

        private class T524044 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            /// <summary>
            /// Zero for the Celsius quantity and 273.15 for Kelvin. It is added to every converted
            /// reading.
            /// </summary>
            private Double offset;

            public override Boolean MeasurementOriginOfInput { get { return true; } }

            /// <summary>
            /// The offset also picks the symbol and the single range. Zero gives the −20 to 120 °C
            /// range, and any other value gives "T" with 250 to 400 K.
            /// </summary>
            public T524044(CASSYIO input, Double offset)
                : base(input, Resources.QuantityTemperature,  offset == 0.0 ? "&J" : "T")
            {
                this.offset = offset;
                if (offset == 0.0)
                    Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.00, -20, 120, 50, 1, Units.DegreeCelsius));//0
                else
                    Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.00, 250, 400, 50, 1, Units.Kelvin));//0
            }

            /// <summary>
            /// Example: 25 °C plus 273.15 gives 298.15 K.
            /// </summary>
            protected override Double GetSensorBoxValue(Double xValue, Double yValue)
            {
                // ToTemperature524044 converts the raw x value, and yValue is not used.
                return Thermistor5K.ToTemperature524044(xValue) + offset;
            }
        }

        public Box524044(CASSY cassy, Int32 ab) : base(cassy, ab, 524044)
        {
            quantityTC = new T524044(this, InCelsius);
            quantityTK = new T524044(this, InKelvin);

            AddConfiguration(quantityTC);
            AddConfiguration(quantityTK);
        }

        #endregion

        #region Overrides
        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }
        #endregion

        #region Drag & drop
        /// <summary>
        /// Each cast yields null when the input is not that box type, so only the branches for a
        /// matching type run.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524045 oldBox45 = invalidInput as Box524045;
            Box524067 oldBox67 = invalidInput as Box524067;
            Box5240673 oldBox673 = invalidInput as Box5240673;
            Box52815 oldBox815 = invalidInput as Box52815;
            // A source quantity is converted only when it is on range index 1. It is then placed
            // on index 0, the only range here. A source on any other index is not carried over at
            // all.
            if (oldBox45 != null)
            {
                if (oldBox45.QuantityTC1.RangeIndex == 1)
                {
                    list.Convert(oldBox45.QuantityTC1, QuantityTC);
                    QuantityTC.RangeIndex = 0;
                }
                if (oldBox45.QuantityTK1.RangeIndex == 1)
                {
                    list.Convert(oldBox45.QuantityTK1, QuantityTK);
                    QuantityTK.RangeIndex = 0;
                }
            }
            // Boxes with a single temperature quantity map it onto the Celsius quantity only,
            // leaving Kelvin untouched.
            if (oldBox67 != null)
                if (oldBox67.QuantityT1.RangeIndex == 1)
                {
                    list.Convert(oldBox67.QuantityT1, QuantityTC);
                    QuantityTC.RangeIndex = 0;
                }
            if (oldBox673 != null)
                if (oldBox673.QuantityT1.RangeIndex == 1)
                {
                    list.Convert(oldBox673.QuantityT1, QuantityTC);
                    QuantityTC.RangeIndex = 0;
                }
            if (oldBox815 != null)
            {
                if (oldBox815.QuantityTC.RangeIndex == 1)
                {
                    list.Convert(oldBox815.QuantityTC, QuantityTC);
                    QuantityTC.RangeIndex = 0;
                }
                if (oldBox815.QuantityTK.RangeIndex == 1)
                {
                    list.Convert(oldBox815.QuantityTK, QuantityTK);
                    QuantityTK.RangeIndex = 0;
                }
            }
        }
        #endregion
    }
}
