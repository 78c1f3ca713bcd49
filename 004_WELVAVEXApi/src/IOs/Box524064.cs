/*
 * Defines a box with one relative-pressure quantity, p, registered as its only configuration and
 * drawn with the pressure-sensor graphic. ConvertFrom takes settings from a Box524038 by
 * converting that box's QuantityP2000 into p; any other source box converts nothing. The quantity
 * offers automatic range selection, an origin, calibration and tare. Taring uses offset
 * compensation towards zero.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box524064 : CASSYIO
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

        public Box524064(CASSY cassy, int ab) : base(cassy, ab, 524064)
        {
            quantityP = new p524064(this);
            AddConfiguration(quantityP);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.PressureSensorS);
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            var u524038 = invalidInput as Box524038;
            // Only the 2000 quantity of Box524038 is used; its other pressure quantities are left
            // for boxes such as Box524065 and Box524066.
            if (u524038 != null) list.Convert(u524038.QuantityP2000, QuantityP);
        }

        /// <summary>
        /// Five ranges run from the ±2000 pair down to ±20. Each step divides the limits by about
        /// three, alternating ×0.3 and ×1/3. All entries share 2000 as their second argument.
        /// </summary>
        private class p524064: CASSYQuantity, IAutoRange, IOrigin, ICalibration, ITare
        {
            public Tare Tare { get { return Tare.ToZero; } }

            public void DoTare() { DoOffsetCompensation(); }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public p524064(CASSYIO input)
                : base(input, Resources.QuantityRelativePressure, "p")
            {
                // The constructor sets no RangeIndex, so p starts on the entry the base class
                // selects.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 2000,
                                   -2000, +2000, 1000, 0, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 2000, 
                                   -600, 600, 200, 0, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 2000, 
                                   -200, 200, 100, 1, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 2000, 
                                   -60, 60, 20, 1, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 2000, 
                                   -20, 20, 10, 2, Units.Hecto + Units.Pascal));
            }
        }
    }
}
