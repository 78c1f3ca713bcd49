/*
 * Models a sensor box input with two quantities: force F in newton, and acceleration a in metres
 * per second squared, labelled a=F/m. The constructor creates both and registers each as a
 * separate configuration, F first. Both tare through DoDacCompensation with 47, mark themselves as
 * the measurement origin of the input and use the same five combinations of box flag and SD2, so
 * they differ only in their other range values and their start range. The box overrides its
 * default oscilloscope interval to 0.05 and its default measurement to Normal.
 */
using System;
using System.Text;
using WELVAVEX.Api;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
	public class Box524042 : CASSYIO
	{
        private CASSYQuantity quantityF;
        private CASSYQuantity quantityA;


		public CASSYQuantity QuantityF
		{
			get { return quantityF; }
		}


		public CASSYQuantity QuantityA
		{
			get { return quantityA; }
		}


        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(CASSYIO.SensorsPocketMobileCollection, CASSYTypes.UmiP); }
        }


        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.05; }
        }


        internal override Measurement DefaultMeasurement
        {
            get {return Measurement.Normal; }
        }


        public Box524042(CASSY cassy, int ab)
            : base(cassy, ab, 524042)
		{
            quantityF = new F524042(this);
            quantityA = new a524042(this);

            AddConfiguration(quantityF);
            AddConfiguration(quantityA);
		}



        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }


        /// <summary>
        /// Only F is carried over from a Box524434; the acceleration quantity keeps its own
        /// settings, and an input of any other type converts nothing.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            Box524434 in434 = invalidInput as Box524434;

            if (in434 != null)
            {
                list.Convert(in434.QuantityF, QuantityF);
            }
        }


		private class F524042 : CASSYQuantity, IAutoRange, IMeasurement, IOrigin, ICalibration, ITare
		{
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            public void DoTare()
            {
                DoDacCompensation(47);
            }


            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }


            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }


            public F524042(CASSYIO input)
                : base(input, Properties.Resources.QuantityForce, "F")
            {
                // Unlike the acceleration quantity, F's constructor sets no RangeIndex after
                // adding its ranges.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 100, -50, 50, 25, 1, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 100, -15, 15, 5, 2, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD2, 100, -5, 5, 2.5, 2, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD2, 100, -1.5, 1.5, 0.5, 3, Units.Newton));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | CASSYRanges.SD2, 100, -0.5, 0.5, 0.25, 3, Units.Newton));
            }
		}


        /// <summary>
        /// Acceleration quantity on the same input as F; its tare, origin and oscilloscope
        /// overrides repeat those of F.
        /// </summary>
        private class a524042 : CASSYQuantity, IAutoRange, IMeasurement, IOrigin, ICalibration, ITare
        {
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }


            public void DoTare()
            {
                DoDacCompensation(47);
            }


            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }


            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }


            /// <summary>
            /// Passes a fourth argument, a=F/m, besides the name and symbol that F passes.
            /// </summary>
            public a524042(CASSYIO input)
                : base(input, Properties.Resources.QuantityAcceleration, "a", "a=F/m")
            {
                // The flag combinations match F's entries position by position, so both quantities
                // use the same combination at any given index.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 2272.7, -1000, 1000, 500, 0, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD2, 2272.7, -300, 300, 100, 1, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1 | CASSYRanges.SD2, 2272.7, -100, 100, 50, 1, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03 | CASSYRanges.SD2, 2272.7, -30, 30, 10, 2, Units.MeterPerSecond2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V01 | CASSYRanges.SD2, 2272.7, -10, 10, 5, 2, Units.MeterPerSecond2));

                // Starts on position 4, the last entry, with flags Box0V01 and SD2.
                RangeIndex = 4;
            }
        }
	}
}
