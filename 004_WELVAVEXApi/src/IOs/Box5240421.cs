/*
 * Models a sensor box input with one force quantity F in kilonewton that has a single range, so it
 * implements IRange instead of IAutoRange. The constructor creates and registers the quantity. The
 * box shortens the default oscilloscope interval to 0.01, sets Normal as the default measurement
 * and tares by offset compensation.
 */
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public class Box5240421 : CASSYIO
	{
        private CASSYQuantity quantityF;


		public CASSYQuantity QuantityF
		{
			get { return quantityF; }
		}


        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(CASSYIO.SensorsPocketMobileCollection, CASSYTypes.UmiP); }
        }


        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.01; }
        }


        internal override Measurement DefaultMeasurement
        {
            get { return Measurement.Normal; }
        }


        public Box5240421(CASSY cassy, int ab)
            : base(cassy, ab, 5240421)
		{
            quantityF = new F5240421(this);
           
            AddConfiguration(quantityF);
		}



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        
		private class F5240421 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration, ITare
		{
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            public void DoTare()
            {
                DoOffsetCompensation();
            }


            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }


            public F5240421(CASSYIO input)
                : base(input, Properties.Resources.QuantityForce, "F")
            {
                // The only entry uses Box1V with no SD flag, so 0 is the only range index that
                // points into the list.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 10, -10, 10, 5, 2, Units.Kilo + Units.Newton));
            }
        }
	}
}
