/*
 * Describes a sensor box with four optical power quantities: a dBm form and a dB form for each of
 * two settings. The two settings differ only in a constant offset, 0.0 or -1.6, which also picks
 * the label. All four are listed as sensor quantities and registered as separate configurations.
 * GetCASSYQuantityFromOldIndexes splits stored range indexes between the dBm and dB quantities,
 * and the dB quantity shifts such an index back on its first range change.
 */
using System;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box5240512 : CASSYIO, ISensorQuantities
    {
        private CASSYQuantity quantityPdbm633;
        private CASSYQuantity quantityPdbm820;
        private CASSYQuantity quantityPdb633;
        private CASSYQuantity quantityPdb820;
        private SensorQuantities sensorQuantities = new SensorQuantities();

        public Box5240512(CASSY cassy, int ab) : base(cassy, ab, 5240512)
        {
            // The offset is added to every computed value, so the second quantity of each pair
            // reads 1.6 lower for the same input.
            sensorQuantities.Add(quantityPdbm633 = new PdBm5240512(this, 0.0));
            sensorQuantities.Add(quantityPdbm820 = new PdBm5240512(this, -1.6));
            sensorQuantities.Add(quantityPdb633 = new PdB5240512(this, 0.0));
            sensorQuantities.Add(quantityPdb820 = new PdB5240512(this, -1.6));
            AddConfiguration(quantityPdbm633);
            AddConfiguration(quantityPdbm820);
            AddConfiguration(quantityPdb633);
            AddConfiguration(quantityPdb820);
        }

        public CASSYQuantity QuantityPdbm633 => quantityPdbm633;

        public CASSYQuantity QuantityPdbm820 => quantityPdbm820;

        public CASSYQuantity QuantityPdb633 => quantityPdb633;

        public CASSYQuantity QuantityPdb820 => quantityPdb820;

        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            switch (quantityIndex)
            {
                // Range indexes 0 to 3 pick the dBm quantity and 4 or more pick the dB one; e.g.
                // quantityIndex 0 with rangeIndex 5 gives QuantityPdb633, and any quantityIndex
                // other than 0 or 1 gives null.
                case 0: return rangeIndex < 4 ? QuantityPdbm633 : QuantityPdb633;
                case 1: return rangeIndex < 4 ? QuantityPdbm820 : QuantityPdb820;
                default: return null;
            }
        }

        public override ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            get { return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities); }
        }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return SensorsPocketMobileCollection; }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        private class PdBm5240512 : CASSYQuantity, IAutoRange, IRange, IMeasurement, IOrigin, ICalibration
        {
            private double offset;
            /// <summary>
            /// The label test compares offset exactly with 0.0, so any other offset gets the 820 nm
            /// label.
            /// </summary>
            public PdBm5240512(CASSYIO input, double offset) :
                base(input, Properties.Resources.QuantityOpticalPower, "P", offset == 0.0 ? "dBm, 633 nm" : "dBm, 820 nm")
            {
                this.offset = offset;
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 1.0, -25, -3, 5, 1, Units.DecibelMilliWatt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1.0, -35, -13, 5, 1, Units.DecibelMilliWatt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 1.0, -45, -23, 5, 1, Units.DecibelMilliWatt));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, -55, -33, 5, 1, Units.DecibelMilliWatt));
                RangeIndex = 2;
                Measurement = Measurement.Mean;
            }

            /// <summary>
            /// Scales the raw value by -2000, floors it at 14 with OverRange set, then converts it
            /// to a log scale that drops 10 per range step. E.g. xValue -0.1 gives 200 and
            /// 10·log10(200) ≈ 23.01, so at RangeIndex 2 with offset 0 the result is 23.01 - 20 -
            /// 36.5 ≈ -33.49.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                xValue *= -2000;
                // The floor keeps Math.Log10 away from zero or negative arguments, which positive
                // raw values produce after the sign flip; e.g. 0.001 gives -2 and is raised to 14.
                if (xValue < 14) { xValue = 14; OverRange = true; }
                return 10 * Math.Log10(xValue) - 10 * RangeIndex - 36.5 + offset;
            }

            /// <summary>
            /// Uses the logarithmic auto-range variant, matching the log conversion.
            /// </summary>
            public override void DoAutoRange()
            {
                DoLogAutoRange();
            }
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
        }

        private class PdB5240512 : CASSYQuantity, IAutoRange, IRange, IMeasurement, IOrigin, ICalibration, ITare
        {
            private double offset;
            public PdB5240512(CASSYIO input, double offset) :
                base(input, Properties.Resources.QuantityOpticalPower, "P", offset == 0.0 ? "dB, 633 nm" : "dB, 820 nm")
            {
                this.offset = offset;
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD10, 1.0, -25, 50, 10, 1, Units.Decibel));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1.0, -35, 40, 10, 1, Units.Decibel));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD0, 1.0, -45, 30, 10, 1, Units.Decibel));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 1.0, -55, 20, 10, 1, Units.Decibel));
                RangeIndex = 2;
                Measurement = Measurement.Mean;

                // Subscribed after RangeIndex = 2, so the constructor's own setting does not
                // trigger the handler.
                RangeChanged += PdB5240512_RangeChanged;
            }

            /// <summary>
            /// On the first range change only, an index of 4 or more is lowered by 4, e.g. 6
            /// becomes 2, which matches the old-index mapping that sends ranges 4 and above here;
            /// the handler then removes itself.
            /// </summary>
            private void PdB5240512_RangeChanged(object sender, EventArgs e)
            {
                if (RangeIndex >= 4)
                    RangeIndex -= 4;
                RangeChanged -= PdB5240512_RangeChanged;
            }

            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                xValue *= -2000;
                if (xValue < 14) { xValue = 14; OverRange = true; }
                // Same conversion as the dBm quantity; the dB quantity differs only in its ranges,
                // label and tare.
                return 10 * Math.Log10(xValue) - 10 * RangeIndex - 36.5 + offset;
            }

            public Tare Tare
            {
                get { return Tare.ToZero; }
            }

            /// <summary>
            /// Tares to zero through offset compensation.
            /// </summary>
            public void DoTare()
            {
                DoOffsetCompensation();
            }

            public override void DoAutoRange()
            {
                DoLogAutoRange();
            }
            public override bool MeasurementOriginOfInput
            {
                get { return true; }
            }
        }
    }
}
