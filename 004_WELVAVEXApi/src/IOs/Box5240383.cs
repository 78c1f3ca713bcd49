/*
 * Models a sensor box input with one magnetic flux density quantity B in microtesla, built and
 * registered in the constructor and exposed as QuantityB. The nested quantity adds three ranges
 * and tares by DoDacCompensation with 47. Unlike the millitesla box, it switches its measurement
 * mode to Mean.
 */
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box5240383 : CASSYIO
	{
        private CASSYQuantity quantityB;


		public CASSYQuantity QuantityB
		{
			get { return quantityB; }
		}


        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP); }
        }


        public Box5240383(CASSY cassy, int ab)
            : base(cassy, ab, 5240383)
        {
            quantityB = new B5240383(this);

            AddConfiguration(quantityB);
        }



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }


		private class B5240383 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration, ITare
		{
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            public void DoTare()
            {
                DoDacCompensation(47);
            }


            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }


            public B5240383(CASSYIO input)
                : base(input, Properties.Resources.QuantityMagneticFlux, "B")
            {
                // Positions 0 to 2, in the order added, step through Box1V, Box0V3 and Box0V1, all
                // with SD20, so this list is shorter than the five entries of the millitesla
                // variant.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20,  333.3, -300, 300, 100, 1, Units.Micro + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD20, 333.3, -100, 100, 50, 1, Units.Micro + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD20, 333.3, -30, 30, 10, 2, Units.Micro + Units.Tesla));

                // Set after the ranges so the quantity starts in Mean mode instead of the mode the
                // base constructor leaves.
                Measurement = Measurement.Mean;
            }
		}
	}
}
