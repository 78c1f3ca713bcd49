/*
 * Models one sensor box input for a CASSY that measures magnetic flux density B through a single
 * quantity. The constructor builds the nested quantity, whose own constructor fills five
 * millitesla ranges, and then registers it with AddConfiguration; QuantityB exposes it to callers.
 * ConvertFrom carries settings over from three other box types, and taring reports Tare.ToZero and
 * runs DoDacCompensation with 47.
 */
using System;
using System.Text;
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box5240382 : CASSYIO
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


        public Box5240382(CASSY cassy, int ab)
            : base(cassy, ab, 5240382)
        {
            quantityB = new B5240382(this);

            AddConfiguration(quantityB);
        }


        
        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }


        /// <summary>
        /// Each as-cast gives null unless the input is of that type, so only the matching blocks
        /// run; an input of any other type leaves the list and QuantityB untouched.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524038 in38 = invalidInput as Box524038;
            Box5240381 in381 = invalidInput as Box5240381;
            Box524436 in436 = invalidInput as Box524436;

            if (in38 != null)
            {
                list.Convert(in38.QuantityB, QuantityB);
            }
            if (in381 != null)
            {
                list.Convert(in381.QuantityBA, QuantityB);
            }
            if (in436 != null)
            {
                list.Convert(in436.QuantityBA, QuantityB);
                // After the Box524436 copy, the index moves two entries further down this
                // quantity's range list, so a copied 1 becomes 3; the list built below holds
                // entries 0 to 4.
                QuantityB.RangeIndex += 2;
            }
        }


        private class B5240382 : CASSYQuantity, IAutoRange, IRmsMeasurement, IOrigin, ICalibration, ITare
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


            public B5240382(CASSYIO input)
                : base(input, Properties.Resources.QuantityMagneticFlux, "B")
            {
                // Entries are appended in this order, so positions 0 to 4 step the box flag from
                // Box1V down to Box0V01, all with SD20.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, 1000, -1000, 1000, 500, 0, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD20, 1000, -300, 300, 100, 1, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD20, 1000, -100, 100, 50, 1, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD20, 1000, -30, 30, 10, 2, Units.Milli + Units.Tesla));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | CASSYRanges.SD20, 1000, -10, 10, 5, 2, Units.Milli + Units.Tesla));
            }
        }
	}
}
