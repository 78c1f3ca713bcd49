/*
 * Models a sensor box input with one voltage quantity U that covers seven ranges, the last two in
 * microvolt, is tared by offset compensation and starts on its third range. The constructor
 * creates and registers the quantity, and the oscilloscope interval default is overridden to 1.
 * The box is drawn with Boxes.Two4mmSensorS, and ConvertFrom copies the quantity of a Box524040.
 */
using System;
using System.Text;
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public class Box5240401 : CASSYIO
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


        public Box5240401(CASSY cassy, int ab)
            : base(cassy, ab, 5240401)
        {
            quantityU = new U5240401(this);

            AddConfiguration(quantityU);
        }



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.Two4mmSensorS);
        }

        
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524040 in40 = invalidInput as Box524040;

            if (in40 != null)
            {
                // No range check is needed here: Box524040 holds five ranges, and every index from
                // 0 to 4 also exists in this quantity's seven-entry list.
                list.Convert(in40.QuantityU, QuantityU);
            }
        }


		private class U5240401 : CASSYQuantity, IAutoRange, IMeasurement, IOrigin, ICalibration, ITare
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


            public U5240401(CASSYIO input)
                : base(input, Properties.Resources.QuantityVoltage, "U")
            {
                // Positions 0 to 3 use SD21 with the box flag stepping from Box1V to Box0V03.
                // Positions 4 to 6 use SD210, and the unit switches from millivolt to microvolt at
                // position 5.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, 100, -100, 100, 50, 1, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD21, 100, -30, 30, 10, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD21, 100, -10, 10, 5, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD21, 100, -3, 3, 1, 3, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 1, -1, 1, 0.5, 3, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD210, 1000, -300, 300, 100, 1, Units.Micro + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD210, 1000, -100, 100, 50, 1, Units.Micro + Units.Volt));

                // Starts on position 2, the Box0V1 with SD21 entry.
                RangeIndex = 2;
            }
        }
	}
}
