/*
 * Describes a sensor box with a pressure quantity and a voltage quantity. The protected
 * constructor takes the box number, so derived boxes get the same quantities and configurations.
 * Two configurations are registered: pressure and voltage together with default axes, and voltage
 * alone.
 */
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box524050 : CASSYIO
    {
        private CASSYQuantity quantityP;
        private CASSYQuantity quantityU;

        public Box524050(CASSY cassy, int ab) : this(cassy, ab, 524050)
        {
        }

        /// <summary>
        /// The public constructor passes 524050, and derived classes pass their own number.
        /// </summary>
        protected Box524050(CASSY cassy, int ab, int sensorBox) : base(cassy, ab, sensorBox)
        {
            quantityP = new p524050(this);
            quantityU = new U524050(this);
            // The first configuration also names default axes, pressure then voltage; the second
            // registers voltage by itself.
            AddConfiguration(new CASSYQuantity[] { quantityP, quantityU }, new DefaultAxes(quantityP, quantityU));
            AddConfiguration(quantityU);
        }

        public CASSYQuantity QuantityP => quantityP;

        public CASSYQuantity QuantityU => quantityU;

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketCollection; }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultBox);
        }

        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.02; }
        }

        internal override Measurement DefaultMeasurement
        {
            get { return Measurement.Normal; }
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // The cast passes null unless the source is a Box524050 or derives from it, such as
            // Box5240501.
            ConvertAllQuantitiesFrom(invalidInput as Box524050, list);
        }

        private class p524050 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration, ITare
        {
            public p524050(CASSYIO input) :
                base(input, Properties.Resources.QuantityBloodPressure, "p")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, -375, 0, 300, 100, 1, Units.Milli + Units.MeterMercury));
            }

            /// <summary>
            /// Tare is fixed to ToZero, and DoTare carries it out by offset compensation of this
            /// quantity.
            /// </summary>
            public Tare Tare
            {
                get { return Tare.ToZero; }
            }

            public void DoTare()
            {
                DoOffsetCompensation();
            }
        }

        private class U524050 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            public U524050(CASSYIO input) :
                base(input, Properties.Resources.QuantityPulse, "U")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, -1.0, -1.0, 1.0, 0.5, 3, Units.Milli + Units.Volt));
            }

            /// <summary>
            /// Overrides the default so the voltage quantity starts closed.
            /// </summary>
            internal override bool DefaultOpen
            {
                get
                {
                    return false;
                }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }
    }
}
