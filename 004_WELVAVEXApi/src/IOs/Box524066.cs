/*
 * Defines a box with one relative-pressure quantity, p, registered as its only configuration and
 * drawn with the pressure-sensor graphic. ConvertFrom converts a Box524038's QuantityP70 into p,
 * and ignores every other input type. The quantity supports automatic range selection, an origin,
 * calibration and tare. Taring uses offset compensation towards zero, as in Box524064, but with
 * limits scaled down to the 70 series.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box524066 : CASSYIO
    {
        private CASSYQuantity quantityP;
        public CASSYQuantity QuantityP
        {
            get { return quantityP; }
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileUmisCollection; }
        }

        public Box524066(CASSY cassy, int ab) : base(cassy, ab, 524066)
        {
            quantityP = new p524066(this);
            AddConfiguration(quantityP);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.PressureSensorS);
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            var u524038 = invalidInput as Box524038;
            // Only the 70 quantity of Box524038 is mapped to this box.
            if (u524038 != null) list.Convert(u524038.QuantityP70, QuantityP);
        }

        /// <summary>
        /// Five symmetric ranges run from ±70 through ±21, ±7 and ±2.1 down to ±0.7. All entries
        /// share 70 as their second argument.
        /// </summary>
        private class p524066: CASSYQuantity, IAutoRange, IOrigin, ICalibration, ITare
        {
            public Tare Tare { get { return Tare.ToZero; } }

            public void DoTare() { DoOffsetCompensation(); }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public p524066(CASSYIO input)
                : base(input, Resources.QuantityRelativePressure, "p")
            {
                // No RangeIndex is assigned, so p starts on the entry the base class picks.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 70,
                                   -70, +70, 25, 1, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 70, 
                                   -21, 21, 10, 2, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 70, 
                                   -7, 7, 2.5, 2, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 70, 
                                   -2.1, 2.1, 1, 3, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 70, 
                                   -0.7, 0.7, 0.25, 3, Units.Hecto + Units.Pascal));
            }
        }
    }
}
