/*
 * Describes a sensor box with two voltage quantities and one binary level quantity, and maps
 * settings from older box types and index schemes onto them. The constructor builds every quantity
 * once: U1 and U are listed as sensor quantities, L is not, and each voltage quantity forms its
 * own configuration paired with L. GetCASSYQuantityFromOldIndexes and ConvertFrom both route
 * stored settings onto these same instances, so the public getters return the objects created in
 * the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace WELVAVEX.Api.IOs
{
    public class Box5240491 : CASSYIO, ISensorQuantities
    {
        private CASSYQuantity quantityU1;
        private CASSYQuantity quantityU;
        private CASSYQuantity quantityL;
        /// <summary>
        /// Holds only U1 and U; L stays out of it, so SensorQuantities reports two entries.
        /// </summary>
        private SensorQuantities sensorQuantities = new SensorQuantities();

        public Box5240491(CASSY cassy, int ab) : base(cassy, ab, 5240491)
        {
            // The assignment inside Add keeps the field and the list entry the same object, so
            // settings changed through QuantityU1 show up in SensorQuantities.
            sensorQuantities.Add(quantityU1 = new ECG5240491(this));
            sensorQuantities.Add(quantityU = new EMG5240491(this));
            quantityL = new L5240491(this);
            // Two configurations are registered, each pairing one voltage quantity with L; L must
            // exist before these calls, which is why it is built first.
            AddConfiguration(quantityU1, quantityL);
            AddConfiguration(quantityU, quantityL);
        }

        public CASSYQuantity QuantityU1 => quantityU1;

        public CASSYQuantity QuantityU => quantityU;

        public CASSYQuantity QuantityL => quantityL;

        public override ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            // Wraps the live list rather than copying it, so callers cannot modify it but do see
            // its current contents.
            get { return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities); }
        }

        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            // Only quantityIndex is used, and the other three indexes are ignored. Index 0 maps to
            // QuantityU, not QuantityU1, so U1 is never reached this way, and any index other than
            // 0 or 1 yields null.
            switch (quantityIndex)
            {
                case 0: return QuantityU;
                case 1: return QuantityL;
                default: return null;
            }
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return CASSYIO.SensorsPocketCollection; }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.01; }
        }

        internal override Measurement DefaultMeasurement
        {
            get { return Measurement.Normal; }
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // Both casts give null for other types, and when neither matches, the method changes
            // nothing.
            var o523 = invalidInput as Box524049;
            var o522 = invalidInput as Box5240491_0;

            if (o523 != null)
            {
                // A Box524049 source supplies both voltage quantities, each matched to its
                // counterpart; L is not converted from this source.
                list.Convert(o523.QuantityU1, QuantityU1);
                list.Convert(o523.QuantityU, QuantityU);
            }
            if (o522 != null)
            {
                list.Convert(o522.QuantityU, QuantityU);
                // After conversion the range index may lie beyond this quantity's three ranges; it
                // is then set to the last one, e.g. index 4 becomes 2.
                if (QuantityU.RangeIndex >= QuantityU.Ranges.Count)
                    QuantityU.RangeIndex = QuantityU.Ranges.Count - 1;
                list.Convert(o522.QuantityL, QuantityL);
            }
        }

        /// <summary>
        /// Voltage quantity with three ranges flagged Box1V, Box0V3 and Box0V1 in that order, so
        /// RangeIndex 0 selects the Box1V entry.
        /// </summary>
        private class ECG5240491 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            public ECG5240491(CASSYIO input) :
                base(input, Properties.Resources.QuantityEcg, "U")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, -1.0, 1.0, 1, 3, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 1.0, -0.3, 0.3, 0.1, 4, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 1.0, -0.1, 0.1, 0.05, 4, Units.Milli + Units.Volt));
            }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Same three range flags in the same order as ECG5240491, with each range's numeric limits
        /// ten times those of ECG5240491.
        /// </summary>
        private class EMG5240491 : CASSYQuantity, IRange, IMeasurement, IOrigin, ICalibration
        {
            public EMG5240491(CASSYIO input) :
                base(input, Properties.Resources.QuantityEmg, "U")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 10.0, -10.0, 10.0, 5, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V3, 10.0, -3.0, 3.0, 1, 3, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box0V1, 10.0, -1.0, 1.0, 0.5, 3, Units.Milli + Units.Volt));
            }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Binary quantity read from a timer input rather than the analog path; it starts closed,
        /// is not shown on either oscilloscope channel and has a single 0 to 1 range.
        /// </summary>
        internal class L5240491 : CASSYTimerQuantity
        {
            internal override bool DefaultOpen
            {
                get
                {
                    return false;
                }
            }
            public override bool Binary
            {
                get { return true; }
            }
            public override bool IsSlowOscilloscopeChannel
            {
                get { return false; }
            }
            public override bool IsFastOscilloscopeChannel
            {
                get { return false; }
            }
            public L5240491(CASSYIO input) :
                base(input, Properties.Resources.QuantityLevel, "L", 0)
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, 0.0, 1.0, 0.5, 0, Units.None));
            }

            internal override void SetMeasuredValue()
            {
                // Reads timer input 0 at this box's AB position and stores 1 when it is set and 0
                // otherwise, so each call yields exactly 0 or 1.
                MeasuredValue = (TimerCASSY.GetTimerInput(AB, 0) ? 1 : 0);
            }
        }
    }
}
