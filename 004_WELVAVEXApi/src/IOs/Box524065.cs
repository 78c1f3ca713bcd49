/*
 * Defines a box with one absolute-pressure quantity, p, registered as its only configuration and
 * drawn with the default sensor graphic. ConvertFrom takes settings from a Box524038 by converting
 * its QuantityP1500 into p. Unlike the relative-pressure boxes, p has no tare or origin, and every
 * range begins at 0. Before a reading reaches the base conversion, its x value is clamped so that
 * it cannot be negative.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box524065 : CASSYIO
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

        public Box524065(CASSY cassy, int ab) : base(cassy, ab, 524065)
        {
            quantityP = new p524065(this);
            AddConfiguration(quantityP);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            var u524038 = invalidInput as Box524038;
            // Only the 1500 quantity of Box524038 is mapped here; any other input type converts
            // nothing.
            if (u524038 != null) list.Convert(u524038.QuantityP1500, QuantityP);
        }

        private class p524065: CASSYQuantity, IAutoRange, ICalibration
        {
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public p524065(CASSYIO input)
                : base(input, Resources.QuantityAbsolutePressure, "p")
            {
                // Each of the five ranges starts at 0, and the upper figure drops from 1500
                // through 450, 150 and 45 to 15.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1500,
                                   0, 1500, 500, 0, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 1500,
                                   0, 450, 100, 1, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 1500,
                                   0, 150, 50, 1, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 1500,
                                   0, 45, 10, 2, Units.Hecto + Units.Pascal));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01, 1500,
                                   0, 15, 5, 2, Units.Hecto + Units.Pascal));
            }

            /// <summary>
            /// Clamps xValue before the base computation: any value of zero or below becomes 0, and
            /// yValue passes through unchanged. For example, xValue −3 is handled as 0, while 12.5
            /// is used as it is.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                return base.GetSensorBoxValue((xValue > 0) ? xValue : 0, yValue);
            }
        }
    }
}
