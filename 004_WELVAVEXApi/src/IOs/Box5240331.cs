/*
 * GM counter box variant under box number 5240331, with a compatibility list built from the base
 * list and CASSYTypes.UmiP, drawn as a standard sensor box.
 */
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    public class Box5240331 : Box524033
    {
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.GetCASSYTypesCollection(base.CompatibleCASSYs, CASSYTypes.UmiP); } }




        public Box5240331(CASSY cassy, int ab)
            : base(cassy, ab, 5240331)
        { }







        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }
    }
}
