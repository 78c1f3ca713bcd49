/*
 * Defines a thermocouple temperature box that offers the same measurement twice, in °C and in
 * Kelvin, as two instances of one nested quantity class that differ only in an additive offset. At
 * construction the offset picks the symbol and the range table, and it is added to every converted
 * value. A raw sample becomes a temperature by passing the scaled thermocouple input and a
 * thermistor-derived value to Thermoelement.ToTemperature. ConvertFrom carries settings over from
 * several other temperature boxes, and DrawGraphic lights a single socket when either quantity is
 * selected.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// A measurement box with a thermocouple as input in Kelvin or °C.
    /// </summary>
    public class Box52815 : CASSYIO
    {
        #region CASSY Quantities

        private CASSYQuantity quantityTC, quantityTK;

        /// <summary>
        /// The nested quantity tests offset == 0 to choose the Celsius symbol and ranges, so this
        /// value must stay zero or the Celsius instance would get the Kelvin table.
        /// </summary>
        private const double InCelsius = 0;
        /// <summary>
        /// This offset is added to every value in Celsius, so the Kelvin quantity reads 273.15
        /// higher than the Celsius one.
        /// </summary>
        private const double InKelvin = 273.15;

        /// <summary>
        /// The temperature in °C.
        /// </summary>
        public CASSYQuantity QuantityTC
        {
            get { return quantityTC; }
        }

        /// <summary>
        /// The temperature in Kelvin.
        /// </summary>
        public CASSYQuantity QuantityTK
        {
            get { return quantityTK; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a BOX 52815.
        /// </summary>
        /// <param name="cassy">The CASSY the BOX belongs to.</param>
        public Box52815(CASSY cassy)
            : base(cassy, 0, 52815)
        {
            quantityTC = new T52815(this, InCelsius);
            quantityTK = new T52815(this, InKelvin);
            AddConfiguration(quantityTC);
            AddConfiguration(quantityTK);
        }

        #endregion

        private class T52815 : CASSYQuantity, IRange, IMeasurement, IOrigin
        {
            #region Additional Properties

            public override bool MeasurementOriginOfInput => true;

            #endregion

            #region Private Fields

            private double offset;

            #endregion

            #region Public Constructors

            /// <summary>
            /// An offset of 0 selects the Celsius symbol, and any other offset gives "T".
            /// </summary>
            public T52815(CASSYIO input, double offset)
                : base(input, Resources.QuantityTemperature, offset == 0 ? "&J" : "T")
            {
                this.offset = offset;

                // 3.3/1.011 = 3.2641 and -2.244/1.011 = -2.2196, a difference of 5.4837; dividing
                // by 2, 1.024 and 28.907 and multiplying by 1000 gives a box scale of about 92.63,
                // shared by every range of both instances.
                double U = 3.3;
                double zero = -2.244;
                U = (U / 1.011);
                zero = zero / 1.011;
                double scale = (U - zero) / 2.0 / 1.024 / 28.906976744186046 * 1000;

                #region Ranges

                // The Kelvin table mirrors the Celsius one entry by entry, shifted by roughly 273
                // and rounded, for example -200..50 °C against 70..320 K and 0..1200 °C against
                // 270..1500 K. The same index therefore means the same span in both units, and
                // only the fourth entry uses TypeK1V.
                if (offset == 0)
                {
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, -200, 50, 50, 1, Units.DegreeCelsius));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, -20, 120, 50, 1, Units.DegreeCelsius));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, -100, 200, 100, 1, Units.DegreeCelsius));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK1V, CASSYRanges.Ntc, scale, 0, 1200, 500, 0, Units.DegreeCelsius));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, 0, 40, 10, 1, Units.DegreeCelsius));
                }
                else
                {
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, 70, 320, 50, 1, Units.Kelvin));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, 250, 400, 50, 1, Units.Kelvin));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, 170, 470, 100, 1, Units.Kelvin));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK1V, CASSYRanges.Ntc, scale, 270, 1500, 500, 0, Units.Kelvin));
                    Ranges.Add(new CASSYRange(CASSYRanges.TypeK0V1, CASSYRanges.Ntc, scale, 270, 310, 10, 1, Units.Kelvin));
                }

                // Both instances start on index 1, which is -20..120 °C or 250..400 K, and measure
                // the mean.
                RangeIndex = 1;
                Measurement = Measurement.Mean;

                #endregion
            }

            #endregion

            #region Additional Methods

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // xValue times the range's box scale is the thermocouple input, and yValue is
                // converted by Thermistor22K.ToTemperature52815 and passed as the second argument.
                // Because the offset is added last, the Kelvin instance reads exactly 273.15 above
                // the Celsius one for the same samples.
                return (Thermoelement.ToTemperature(xValue * Range.BoxScale, Thermistor22K.ToTemperature52815(yValue)) + offset);
            }

            #endregion
        }

        public override string SensorBoxName => "";

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get
            {
                return GetCASSYTypesCollection(CASSYTypes.MicroTemperature);
            }
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawSymbol(g.SocketM, SymbolStyle.Left, this);
            // Only one socket is drawn, and it is shared by both quantities.
            g.DrawSocket(g.SocketM, Sockets.Red4mm, QuantityTC.Selected || QuantityTK.Selected);
            return g.SmallBox;
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // For Box524036 and Box524044, the range index is reset to 1 after each conversion,
            // overriding whatever index Convert produced, while Box524045 keeps the converted
            // index.
            if (invalidInput is Box524036 btcLegacy)
            {
                list.Convert(btcLegacy.QuantityTC, QuantityTC);
                QuantityTC.RangeIndex = 1;
                list.Convert(btcLegacy.QuantityTK, QuantityTK);
                QuantityTK.RangeIndex = 1;
            }
            if (invalidInput is Box524044 btc2)
            {
                list.Convert(btc2.QuantityTC, QuantityTC);
                QuantityTC.RangeIndex = 1;
                list.Convert(btc2.QuantityTK, QuantityTK);
                QuantityTK.RangeIndex = 1;
            }
            if (invalidInput is Box524045 btc3)
            {
                list.Convert(btc3.QuantityTC1, QuantityTC);
                list.Convert(btc3.QuantityTK1, QuantityTK);
            }
            // Box524067 and Box5240673 supply only their first temperature, so only the Celsius
            // quantity is converted.
            if (invalidInput is Box524067 v)
                list.Convert(v.QuantityT1, QuantityTC);
            if (invalidInput is Box5240673 v1)
                list.Convert(v1.QuantityT1, QuantityTC);
        }

        /// <summary>
        /// The default oscilloscope interval for this box is overridden to 1.
        /// </summary>
        internal override double DefaultOscilloscopeInterval => 1;
    }
}
