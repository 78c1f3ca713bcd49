using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box524062 : CASSYIO
    {
        private CASSYQuantity quantityU;
        public CASSYQuantity QuantityU
        {
            get { return quantityU; }
        }
        private CASSYQuantity quantityI;
        public CASSYQuantity QuantityI
        {
            get { return quantityI; }
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileUmisCollection; }
        }

        public Box524062(CASSY cassy, int ab) : base(cassy, ab, 524062)
        {
            quantityU = new U524062(this);
            quantityI = new I524062(this);
            AddConfiguration(quantityU);
            AddConfiguration(quantityI);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.Two4mmSensorS);
        }

        /// <summary>
        /// Each cast yields null unless invalidInput is that type, so only the matching branches
        /// run. Every branch calls list.Convert first and adjusts RangeIndex afterwards, because
        /// the shift acts on the index that the conversion leaves behind.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            var u524005 = invalidInput as Box524005;
            var u524010 = invalidInput as Box524010;
            var u524013 = invalidInput as Box524013;
            var u5240621 = invalidInput as Box5240621;
            var u524438 = invalidInput as Box524438;
            var u52811 = invalidInput as Box52811;
            var u52812 = invalidInput as Box52812;
            if (u524005 != null)
            {
                // U524062 lists nothing below the ±0.3 pair, so a source voltage with a Range.Max
                // under 0.3 is not carried over.
                if (u524005.AB == 0 && u524005.QuantityUA.Range.Max >= 0.3)
                    list.Convert(u524005.QuantityUA, QuantityU);
                // A maximum of 3 or 0.1 has no counterpart among the ±1 and ±0.3 pairs of I524062,
                // so those ranges are skipped. The remaining ones move down one entry.
                if (u524005.AB == 1 && 
                    u524005.QuantityIB.Range.Max != 3 && u524005.QuantityIB.Range.Max != 0.1)
                {
                    list.Convert(u524005.QuantityIB, QuantityI);
                    QuantityI.RangeIndex -= 1;
                }
            }
            if (u524010 != null)
            {
                if (u524010.AB == 0 &&
                    u524010.QuantityIA.Range.Max != 3 && u524010.QuantityIA.Range.Max != 0.1)
                {
                    list.Convert(u524010.QuantityIA, QuantityI);
                    QuantityI.RangeIndex -= 1;
                }
                // A voltage with Range.Max 100 is left unconverted; any other voltage is converted
                // and moved down one entry in U524062's list.
                if (u524010.QuantityU.Range.Max != 100)
                {
                    list.Convert(u524010.QuantityU, QuantityU);
                    QuantityU.RangeIndex -= 1;
                }
            }
            if (u524013 != null)
            {
                // Only currents whose maximum falls between 0.3 and 1, the two pairs I524062
                // lists, are taken over.
                if (u524013.AB == 0 &&
                    u524013.QuantityIA.Range.Max <= 1 && u524013.QuantityIA.Range.Max >= 0.3)
                {
                    list.Convert(u524013.QuantityIA, QuantityI);
                    QuantityI.RangeIndex -= 1;
                }
                // The voltage is taken only for maxima from 0.3 to 30, and it is shifted two
                // entries down the U list.
                if (u524013.QuantityU.Range.Max >= 0.3 && u524013.QuantityU.Range.Max <= 30)
                {
                    list.Convert(u524013.QuantityU, QuantityU);
                    QuantityU.RangeIndex -= 2;
                }
            }
            if (u5240621 != null)
            {
                // U5240621 has a ±0.1 voltage entry that U524062 lacks, so that range is excluded.
                // The other voltage entries start at the same ±30 pair in both lists, so no index
                // shift is needed.
                if (u5240621.QuantityU.Range.Max != 0.1)
                    list.Convert(u5240621.QuantityU, QuantityU);
                // This is the inverse of the +1 in Box5240621.ConvertFrom. I5240621 has an extra
                // leading ±3 entry. For example, its index 1 (±1) becomes index 0 (±1) here.
                if (u5240621.QuantityI.Range.Max != 3 && u5240621.QuantityI.Range.Max != 0.1)
                {
                    list.Convert(u5240621.QuantityI, QuantityI);
                    QuantityI.RangeIndex -= 1;
                }
            }
            if (u524438 != null)
            {
                list.Convert(u524438.QuantityU, QuantityU);
            }
            if (u52811 != null)
            {
                list.Convert(u52811.QuantityU, QuantityU);
            }
            // The null check comes first, so the Range.Max comparisons run only when the input
            // really is a Box52812.
            if (u52812 != null &&
                u52812.QuantityI.Range.Max >= 0.3 && u52812.QuantityI.Range.Max <= 1)
            {
                list.Convert(u52812.QuantityI, QuantityI);
                QuantityI.RangeIndex -= 1;
            }
        }

        /// <summary>
        /// This voltage quantity offers automatic range selection, RMS measurement, origin
        /// handling, calibration and tare. Taring goes through offset compensation towards zero.
        /// </summary>
        private class U524062 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration, ITare
        {
            public Tare Tare { get { return Tare.ToZero; } }

            public void DoTare() { DoOffsetCompensation(); }

            public override string Symbol
            {
                get
                {
                    // On a Sensor2 unit the symbol gets a trailing apostrophe, for example U
                    // becomes U'. On every other unit type the base symbol is returned unchanged.
                    return (CASSY.CASSYClassType != CASSYTypes.Sensor2) ?
                        base.Symbol : (base.Symbol + '\'');
                }
            }
            
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public U524062(CASSYIO input)
                : base(input, Resources.QuantityVoltage, "U")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 100,
                    -30, +30, 10, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 100,
                    -10, +10, 5, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 100,
                    -3, +3, 1, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 100,
                    -1, +1, 0.5, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V003, 100,
                    -0.3, +0.3, 0.1, 4, Units.Volt));
                // The five ranges are indexed 0 to 4. Setting RangeIndex to 1 starts the voltage
                // on the second entry instead of the first.
                RangeIndex = 1;
            }
        }

        /// <summary>
        /// The current counterpart of U524062 has the same tare, symbol and flag behaviour, but
        /// only two ranges. The constructor leaves RangeIndex at whatever value the base class
        /// sets.
        /// </summary>
        private class I524062 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration, ITare
        {
            public Tare Tare { get { return Tare.ToZero; } }

            public void DoTare() { DoOffsetCompensation(); }

            public override string Symbol
            {
                get
                {
                    return (CASSY.CASSYClassType != CASSYTypes.Sensor2) ?
                        base.Symbol : (base.Symbol + '\'');
                }
            }
            
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public I524062(CASSYIO input)
                : base(input, Resources.QuantityCurrent, "I", "R = 1 &W")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 100,
                    -1, +1, 0.5, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V003, 100,
                    -0.3, +0.3, 0.1, 4, Units.Ampere));
            }
        }
    }
}
