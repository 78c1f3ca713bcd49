/*
 * A Box524051 variant with box number 5240511 that keeps the same five quantities and conversion,
 * adds UmiC and UmiB to the compatible list and is drawn with DinSensorS instead of DinBox.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box5240511 : Box524051
    {
        public Box5240511(CASSY cassy, int ab) : base(cassy, ab, 5240511)
        {
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiC, CASSYTypes.UmiB); }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DinSensorS);
        }
    }
}
