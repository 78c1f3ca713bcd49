/*
 * Models a sensor box input with one millivolt quantity U that is tared by offset compensation and
 * starts on its third range. The constructor creates and registers the quantity, and the default
 * oscilloscope interval is overridden to 1. ConvertFrom takes over the quantity of a Box5240401
 * only when its range index fits this box's shorter range list.
 */
using System;
using System.Text;
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box524040 : CASSYIO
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


        internal override double DefaultOscilloscopeInterval
        {
            get { return 1; }
        }


        public Box524040(CASSY cassy, int ab)
            : base(cassy, ab, 524040)
        {
            quantityU = new U524040(this);

            AddConfiguration(quantityU);
        }



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.Two4mmBox);
        }


        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box5240401 in401 = invalidInput as Box5240401;

            if (in401 != null)
            {
                // Box5240401 adds seven ranges and this quantity five, so only source indexes 0 to
                // 4 are copied; a source at index 5 or 6 is skipped, and this quantity keeps its
                // own range.
                if (in401.QuantityU.RangeIndex < 5)
                {
                    list.Convert(in401.QuantityU, QuantityU);
                }
            }
        }


        private class U524040 : CASSYQuantity, IAutoRange, IMeasurement, IOrigin, ICalibration, ITare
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


            public U524040(CASSYIO input)
                : base(input, Properties.Resources.QuantityVoltage, "U")
            {
                // Entries alternate Box1V and Box0V3 while the SD flag moves from SD2 to SD20 to
                // SD21, filling positions 0 to 4.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 100, -100, 100, 50, 1, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 100, -30, 30, 10, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, 10, -10, 10, 5, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD20, 10, -3, 3, 1, 3, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, 1, -1, 1, 0.5, 3, Units.Milli + Units.Volt));

                // Chooses position 2 in the list above, the Box1V with SD20 entry, as the starting
                // range.
                RangeIndex = 2;
            }
		}
	}
}
