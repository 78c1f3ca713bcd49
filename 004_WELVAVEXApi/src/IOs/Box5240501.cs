/*
 * A Box524050 variant with box number 5240501 that keeps the same quantities and conversion, adds
 * UmiB to the compatible list and is drawn with DefaultSensorS instead of DefaultBox.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box5240501 : Box524050
    {
        public Box5240501(CASSY cassy, int ab) : base(cassy, ab, 5240501)
        {
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiB); }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }
    }
}
