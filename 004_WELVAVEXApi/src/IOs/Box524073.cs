/*
 * Models a sensor box that measures a path s and a transit time Δt and, in labm mode, a velocity v
 * derived from s. The constructor and the two conversion hooks share the three quantity fields.
 * The labm flag, or a later call to ConvertQuantitiesToLabm, decides whether v exists; during a
 * switch to LabX, v is removed first and cleared only after the base conversion finishes. Each
 * nested quantity fixes its own ranges, and the s and Δt quantities map raw sensor-box readings
 * onto their current range.
 */
using WELVAVEX.Api.Properties;
using System;

namespace WELVAVEX.Api.IOs
{
    public class Box524073 : CASSYIO
    {
        /// <summary>
        /// Every constructor call sets quantityS and quantityDT; quantityV stays null unless the
        /// box is in labm mode.
        /// </summary>
        private CASSYQuantity quantityS;
        private CASSYQuantity quantityV;
        private CASSYQuantity quantityDT;

        public CASSYQuantity QuantityS
        {
            get
            {
                return quantityS;
            }
        }

        public CASSYQuantity QuantityV
        {
            get
            {
                return quantityV;
            }
        }

        public CASSYQuantity QuantityDT
        {
            get
            {
                return quantityDT;
            }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get
            {
                return GetCASSYTypesCollection(SensorsPocketMobileCollection, CASSYTypes.UmiP);
            }
        }

        public Box524073(CASSY cassy, int ab, bool labm)
            : base(cassy, ab, 524073)
        {
            // v is built from quantityS, so quantityS has to exist before the labm branch below
            // runs.
            quantityS = new s524073(this);
            if (labm)
            {
                quantityV = new v524073(quantityS);
            }
            quantityDT = new dt524073(this);
            AddConfiguration(quantityS);
            AddConfiguration(quantityDT);
            if (labm)
            {
                AddConfiguration(quantityS, quantityV);
            }
        }

        /// <summary>
        /// The creation order matches the labm constructor: S, then V, then Δt. To get that order,
        /// Δt is removed, V is created, and Δt is added back with its configuration. This method
        /// always returns true.
        /// </summary>
        public override bool ConvertQuantitiesToLabm()
        {
            RemoveQuantity(quantityDT);
            quantityV = new v524073(quantityS);
            AddQuantity(quantityDT);
            AddConfiguration(quantityDT);
            AddConfiguration(quantityS, quantityV);
            return true;
        }

        protected override void BeginConvertToLabX()
        {
            RemoveQuantity(quantityV);
        }

        /// <summary>
        /// The field is cleared only after the base conversion has finished, so quantityV keeps its
        /// reference throughout that step.
        /// </summary>
        protected override void EndConvertToLabX()
        {
            base.EndConvertToLabX();
            quantityV = null;
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        /// <summary>
        /// Two sets of four ranges share the spans 1, 2, 10 and 20 m. The first set starts at 0,
        /// for example 0..1. The second set is centred on zero, for example -0.5..0.5.
        /// </summary>
        private class s524073 : CASSYQuantity, IRange,IMeasurement,IOrigin,ICalibration,ITare,IMirror
        {
            #region ITare Members

            public Tare Tare
            {
                get { return IOs.Tare.ToZero; }
            }

            public void DoTare()
            {
                DoOffsetCompensation();
            }

            #endregion

            #region IMirror Members

            public Mirror Mirror
            {
                get { return IOs.Mirror.MirrorS; }
            }

            /// <summary>
            /// Negating both Factor and Offset flips the sign. Calling the method a second time
            /// restores the original values.
            /// </summary>
            public void DoMirror()
            {
                Factor *= -1;
                Offset *= -1;
            }

            #endregion

            public override bool IsFastOscilloscopeChannel
            {
                get
                {
                    return true;
                }
            }

            public s524073(CASSYIO input)
                : base(input, WELVAVEX.Api.Properties.Resources.QuantityPath, "s")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD2, 1, 0.0, 1.0, 0.5, 4, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 2, 0.0, 2.0, 1.0, 3, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD20, 10, 0.0, 10.0, 5, 3, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD0, 20, 0.0, 20.0, 10, 2, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD2, 1, -0.5, 0.5, 0.5, 4, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 2, -1.0, 1.0, 1.0, 3, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD20, 10, -5.0, 5.0, 5, 3, Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD0, 20, -10.0, 10.0, 10, 2, Units.Meter));
            }

            /// <summary>
            /// The reading xValue in -1..1 maps linearly to 0..BoxScale, offset by Range.Min + 0.2.
            /// For example, xValue = -1 gives Range.Min + 0.2, and xValue = 1 gives BoxScale +
            /// Range.Min + 0.2.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                return Range.BoxScale * (xValue + 1) / 2 + Range.Min+0.2;
            }
        }

        private class v524073 : CASSYDerivationQuantity, IRangeMax, IRange, IOrigin
        {
            #region IRangeMax Members

            public double RangeMax
            {
                get
                {
                    return Range.Max;
                }
                set
                {
                    // Zero or negative values are ignored. A positive value sets a symmetric
                    // range; for example, 2 gives -2..2.
                    if (value > 0)
                    {
                        Range.Min = -value;
                        Range.Max = value;
                    }
                }
            }

            #endregion

            public v524073(CASSYQuantity sourceQuantity)
                : base(sourceQuantity, WELVAVEX.Api.Properties.Resources.QuantityVelocity, "v")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1.0, 1.0, 0.5, 2, Units.MeterPerSecond));
                // This quantity is hidden by default.
                Visible = false;
            }
        }

        private class dt524073 : CASSYQuantity, IRange,IMeasurement,IOrigin,ICalibration,ITare
        {
            #region ITare Members

            public Tare Tare
            {
                get { return IOs.Tare.ToZero; }
            }

            public void DoTare()
            {
                DoOffsetCompensation();
            }

            #endregion

            public override bool IsFastOscilloscopeChannel
            {
                get
                {
                    return true;
                }
            }

            public dt524073(CASSYIO input)
                : base(input, WELVAVEX.Api.Properties.Resources.QuantityTransitTime, "&Dt")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD2, 6.6667, 0.0, 5.0, 1.0, 3, Units.Nano + Units.Second));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V, 13.333, 0.0, 10.0, 5.0, 2, Units.Nano + Units.Second));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD20, 66.667, 0.0, 50.0, 10.0, 2, Units.Nano + Units.Second));
                // The four ranges span 0..5, 0..10, 0..50 and 0..100 ns.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V| CASSYRanges.SD0, 133.33, 0.0, 100.0, 50.0, 1, Units.Nano + Units.Second));
            }

            /// <summary>
            /// This uses the same linear mapping as s, but the offset is a fixed 1.3333 rather than
            /// being derived from Range.Min.
            /// </summary>
            protected override double GetSensorBoxValue(double xValue, double yValue)
            {
                return Range.BoxScale * (xValue + 1) / 2 + 1.3333;
            }
        }
    }
}
