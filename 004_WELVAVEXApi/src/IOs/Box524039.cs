/*
 * Models a sensor box input for a CASSY with one voltage quantity U, created and registered in the
 * constructor and drawn with Boxes.Two4mmBox. The compatible CASSY list is the shared sensor
 * collection unchanged, and the quantity defines no tare or conversion logic, only five volt
 * ranges.
 */
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box524039 : CASSYIO
	{
        private CASSYQuantity quantityU;


		public CASSYQuantity QuantityU
		{
			get { return quantityU; }
		}


        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileCollection; }
        }


        public Box524039(CASSY cassy, int ab)
            : base(cassy, ab, 524039)
        {
            quantityU = new U524039(this);

            AddConfiguration(quantityU);
        }



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.Two4mmBox);
        }


		private class U524039 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration
		{
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }


            public U524039(CASSYIO input)
                : base(input, Properties.Resources.QuantityVoltage, "U")
            {
                // All five entries share Box1V and differ only in the SD flag, so a change of
                // range index changes the SD setting, from SD20 through SD210, while the box flag
                // stays fixed.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, 30, -30, 30, 10, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 10, -10, 10, 5, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, 3, -3, 3, 1, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1, -1, 1, 0.5, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 0.3, -0.3, 0.3, 0.1, 4, Units.Volt));
            }
        }
	}
}
