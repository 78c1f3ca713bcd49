/*
 * Sets up a sensor box with one absolute-pressure quantity, p, which is registered as the box's
 * only configuration. It draws the box with the default sensor graphic. Unlike the other boxes in
 * this group, it declares no conversion from other boxes and offers the shorter compatibility list
 * without the Umis entry.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    public class Box524061 : CASSYIO
    {
        private CASSYQuantity quantityP;
        public CASSYQuantity QuantityP
        {
            get { return quantityP; }
        }

        /// <summary>
        /// Returns SensorsPocketMobileCollection, not the Umis variant used by the neighbouring
        /// boxes, so fewer unit types accept this box.
        /// </summary>
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileCollection; }
        }

        public Box524061(CASSY cassy, int ab) : base(cassy, ab, 524061)
        {
            quantityP = new p524061(this);
            AddConfiguration(quantityP);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        private class p524061 : CASSYQuantity, IRange, IMeasurement, ICalibration
        {
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public p524061(CASSYIO input)
                : base(input, Resources.QuantityAbsolutePressure, "p")
            {
                // Only one range is added, and the quantity implements IRange rather than
                // IAutoRange. Range selection therefore has just this entry.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1000,
                                   0, 1000, 500, 0, Units.Hecto + Units.Pascal));
            }
        }
    }
}
