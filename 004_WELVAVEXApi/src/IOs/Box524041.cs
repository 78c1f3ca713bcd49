/*
 * Models a sensor box input with one force quantity F in millinewton, created and registered in
 * the constructor. Unlike the boxes drawn with DrawStandardBox, DrawGraphic paints a large box, a
 * symbol and a DIN socket itself. The quantity tares through DoSD2Compensation and toggles SD10
 * when its box LED action runs, and ConvertFrom copies every quantity of a Box524060.
 */
using WELVAVEX.Api;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
	public class Box524041 : CASSYIO
	{
        private CASSYQuantity quantityF;


		public CASSYQuantity QuantityF
		{
			get { return quantityF; }
		}


        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileCollection; }
        }


        public Box524041(CASSY cassy, int ab)
            : base(cassy, ab, 524041)
		{
            quantityF = new F524041(this);

            AddConfiguration(quantityF);
		}



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            // Draws the box, the symbol above socket U and the socket, whose last argument is true
            // only while at least one quantity is selected. The big box rectangle is returned as
            // the drawn area.
            g.DrawBox(g.BigBox, SensorBoxValid);
            g.DrawSymbol(g.SocketU, SymbolStyle.Top, this);
            g.DrawSocket(g.SocketU, Sockets.Din, SelectedQuantities.Count > 0);
            return g.BigBox;
        }


        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // The as-cast passes null for any input that is not a Box524060.
            ConvertAllQuantitiesFrom(invalidInput as Box524060, list);
        }



        private class F524041 : CASSYQuantity, IAutoRange, IMeasurement, IOrigin, ICalibration, ITare, IBoxLed
		{
            public void DoBoxLed()
            {
                DoSD10Toggle(); 
            }


            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            public void DoTare()
            {
                DoSD2Compensation();
            }


            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }


            public F524041(CASSYIO input)
                : base(input, Properties.Resources.QuantityForce, "F")
            {
                // The first two entries carry only a box flag, and the later ones add SD0 or SD1.
                // Position 2, chosen below as the start, is Box1V with SD0.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1020, -1000, 1000, 500, 0, Units.Milli + Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 1020, -300, 300, 100, 1, Units.Milli + Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 102, -100, 100, 50, 1, Units.Milli + Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 102, -30, 30, 10, 2, Units.Milli + Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10.2, -10, 10, 5, 2, Units.Milli + Units.Newton));

                RangeIndex = 2;
            }
		}
	}
}
