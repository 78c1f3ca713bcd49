/*
 * Describes a sensor box with five illuminance quantities that share the symbol E and are told
 * apart by a unit or band label and by calibration type. The constructor builds each quantity
 * once, lists it as a sensor quantity and registers it as its own single-quantity configuration.
 * The protected constructor takes the box number, so derived boxes reuse all of this. Conversion
 * takes the lux setting from a Box524444 and all quantities from this class or its subclasses.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace WELVAVEX.Api.IOs
{
    public class Box524051 : CASSYIO, ISensorQuantities
    {
        private CASSYQuantity quantityLux;
        private CASSYQuantity quantityIR;
        private CASSYQuantity quantityUva;
        private CASSYQuantity quantityUvb;
        private CASSYQuantity quantityUvc;
        /// <summary>
        /// Holds all five quantities in construction order: lux, IR, UVA, UVB, UVC.
        /// </summary>
        private SensorQuantities sensorQuantities = new SensorQuantities();

        public Box524051(CASSY cassy, int ab) : this(cassy, ab, 524051)
        {
        }

        protected Box524051(CASSY cassy, int ab, int sensorBox) : base(cassy, ab, sensorBox)
        {
            // Each assignment inside Add makes the field and the list entry the same object.
            sensorQuantities.Add(quantityLux = new Lux524051(this));
            sensorQuantities.Add(quantityIR = new IR524051(this));
            sensorQuantities.Add(quantityUva = new UVA524051(this));
            sensorQuantities.Add(quantityUvb = new UVB524051(this));
            sensorQuantities.Add(quantityUvc = new UVC524051(this));
            // One configuration per quantity, in the same order as the sensor list.
            AddConfiguration(quantityLux);
            AddConfiguration(quantityIR);
            AddConfiguration(quantityUva);
            AddConfiguration(quantityUvb);
            AddConfiguration(quantityUvc);
        }

        public CASSYQuantity QuantityLux => quantityLux;

        public CASSYQuantity QuantityIR => quantityIR;

        public CASSYQuantity QuantityUva => quantityUva;

        public CASSYQuantity QuantityUvb => quantityUvb;

        public CASSYQuantity QuantityUvc => quantityUvc;

        public override ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            // Wraps the live list rather than copying it.
            get { return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities); }
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileCollection; }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DinBox);
        }

        /// <summary>
        /// Both steps run for any source. A Box524444 contributes only its lux quantity, and the
        /// second cast is null unless the source is a Box524051 or derives from it.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            var o524444 = invalidInput as Box524444;
            if (o524444 != null)
                list.Convert(o524444.QuantityLux, QuantityLux);
            ConvertAllQuantitiesFrom(invalidInput as Box524051, list);
        }

        /// <summary>
        /// Lux quantity with seven ranges; RangeIndex 2 selects the third entry, flagged Box1V with
        /// SD1, and Mean is the default measurement mode.
        /// </summary>
        private class Lux524051 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
        {
            public Lux524051(CASSYIO input) :
                base(input, Properties.Resources.QuantityIlluminance, "E", "Lux")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 100, 0, 100, 50, 1, Units.Kilo + Units.Lux));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD10, 100, 0.0, 30, 10, 2, Units.Kilo + Units.Lux));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 10, 0.0, 10, 5, 2, Units.Kilo + Units.Lux));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 10, 0.0, 3, 1, 3, Units.Kilo + Units.Lux));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 1000, 0, 1000, 500, 0, Units.Lux));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 1000, 0.0, 300, 100, 1, Units.Lux));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 99, 0, 100, 50, 1, Units.Lux));
                // Set after all ranges are added so the index points at an existing entry; with
                // fewer than three ranges it would be out of range.
                RangeIndex = 2;
                Measurement = Measurement.Mean;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Inputs at or below zero, and NaN because NaN > 0 is false, reach the base
                // conversion as 0; e.g. -0.004 becomes 0, while 0.25 passes unchanged.
                return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
            }

            /// <summary>
            /// Selects the lux calibration; each of the other four quantities returns its own
            /// calibration type.
            /// </summary>
            internal override CalibrationType CalibrationType
            {
                get { return CalibrationType.Lux; }
            }
            /// <summary>
            /// All five quantities return true here and are marked as fast oscilloscope channels.
            /// </summary>
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Infrared quantity with seven ranges in watts per square metre; RangeIndex 2 selects the
        /// third entry, flagged Box1V with SD0, and Mean is the default measurement mode.
        /// </summary>
        private class IR524051 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
        {
            public IR524051(CASSYIO input) :
                base(input, Properties.Resources.QuantityIlluminance, "E", "IR")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1020, 0, 1000, 500, 0, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 1020, 0.0, 300, 100, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 102, 0.0, 100, 50, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 102, 0.0, 30, 10, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 10.2, 0.0, 10, 5, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 10.2, 0.0, 3, 1, 3, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 10.2, 0.0, 1, 0.5, 3, Units.WattPerMeter2));
                RangeIndex = 2;
                Measurement = Measurement.Mean;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Same clamp as the lux quantity: non-positive or NaN input is passed on as 0.
                return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
            }

            internal override CalibrationType CalibrationType
            {
                get { return CalibrationType.IR; }
            }
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }

        /// <summary>
        /// UVA quantity with only five ranges; RangeIndex 2 selects the third entry, the plain
        /// Box0V3 one, so removing ranges below three would break this default.
        /// </summary>
        private class UVA524051 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
        {
            public UVA524051(CASSYIO input) :
                base(input, Properties.Resources.QuantityIlluminance, "E", "UVA")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 4480, 0, 1000, 500, 0, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 448, 0.0, 300, 100, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 448, 0.0, 100, 50, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 448, 0.0, 30, 10, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 448, 0.0, 10, 5, 2, Units.WattPerMeter2));
                RangeIndex = 2;
                Measurement = Measurement.Mean;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Same clamp to 0 for non-positive or NaN input.
                return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
            }

            internal override CalibrationType CalibrationType
            {
                get { return CalibrationType.UVA; }
            }
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }

        /// <summary>
        /// UVB quantity whose seven ranges follow the same flag order as IR524051, so RangeIndex 2
        /// again selects the Box1V with SD0 entry.
        /// </summary>
        private class UVB524051 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
        {
            public UVB524051(CASSYIO input) :
                base(input, Properties.Resources.QuantityIlluminance, "E", "UVB")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 2450, 0.0, 1000, 500, 0, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 2450, 0.0, 300, 100, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 245, 0.0, 100, 50, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 245, 0.0, 30, 10, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 24.5, 0.0, 10, 5, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 24.5, 0.0, 3, 1, 3, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 24.5, 0.0, 1, 0.5, 3, Units.WattPerMeter2));
                RangeIndex = 2;
                Measurement = Measurement.Mean;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Same clamp to 0 for non-positive or NaN input.
                return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
            }

            internal override CalibrationType CalibrationType
            {
                get { return CalibrationType.UVB; }
            }
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }

        /// <summary>
        /// UVC quantity whose seven ranges start at Box0V3 with SD1 and end with Box0V03, a
        /// different order from UVB, so RangeIndex 2 here selects the Box0V3 with SD0 entry.
        /// </summary>
        private class UVC524051 : CASSYQuantity, IAutoRange, IRange, IMeasurement, ICalibration
        {
            public UVC524051(CASSYIO input) :
                base(input, Properties.Resources.QuantityIlluminance, "E", "UVC")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD1, 7350, 0, 1000, 500, 0, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 735, 0.0, 300, 100, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3 | CASSYRanges.SD0, 735, 0.0, 100, 50, 1, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 73.5, 0.0, 30, 10, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 73.5, 0.0, 10, 5, 2, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 73.5, 0.0, 3, 1, 3, Units.WattPerMeter2));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V03, 73.5, 0.0, 1, 0.5, 3, Units.WattPerMeter2));
                RangeIndex = 2;
                Measurement = Measurement.Mean;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                // Same clamp to 0 for non-positive or NaN input.
                return base.GetSensorBoxValue(xValue > 0 ? xValue : 0, yValue);
            }

            internal override CalibrationType CalibrationType
            {
                get { return CalibrationType.UVC; }
            }
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }
    }
}
