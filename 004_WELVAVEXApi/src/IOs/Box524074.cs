/*
 * Extends Box524034 with a path quantity in mm and, depending on the mode, either a velocity in mm
 * derived from it (labm) or an angle β in mm. The two SensorQuantities lists pair each base
 * quantity with its mm counterpart: QuantityS with s in mm, and QuantityBeta with β in mm. The
 * constructor and the labm/LabX conversions keep the fields, the lists and the configurations
 * consistent. In labm mode quantityBetaInMM is null, and in LabX mode quantityVInMM is null.
 * Several members therefore check for null before reading these fields.
 */
using WELVAVEX.Api.Properties;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    public class Box524074 : Box524034, ISensorQuantities
    {
        private CASSYQuantity quantitySInMM;
        private CASSYQuantity quantityVInMM;
        private CASSYQuantity quantityBetaInMM;

        public CASSYQuantity QuantitySInMM
        {
            get
            {
                return quantitySInMM;
            }
        }

        public CASSYQuantity QuantityVInMM
        {
            get
            {
                return quantityVInMM;
            }
        }

        public CASSYQuantity QuantityBetaInMM
        {
            get
            {
                return quantityBetaInMM;
            }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            get
            {
                return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities);
            }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities2
        {
            get
            {
                return new ReadOnlyCollection<CASSYQuantity>(sensorQuantities2);
            }
        }

        protected override bool UsesSocketE
        {
            get
            {
                // The null check is needed because labm mode leaves quantityBetaInMM null.
                return base.UsesSocketE || QuantitySInMM.Selected || (QuantityBetaInMM != null && QuantityBetaInMM.Selected);
            }
        }

        internal override double DefaultOscilloscopeInterval
        {
            get
            {
                // The interval is 0.2 while s in mm or β in mm is selected; otherwise the base
                // value applies.
                return QuantitySInMM.Selected || (QuantityBetaInMM != null && QuantityBetaInMM.Selected) ? 0.2 : base.DefaultOscilloscopeInterval;
            }
        }

        public Box524074(CASSY cassy, int ab)
            : this(cassy, ab, false)
        {
        }

        /// <summary>
        /// Field initializers run before the base constructor, so both lists already exist when the
        /// constructor body fills them.
        /// </summary>
        private SensorQuantities sensorQuantities = new SensorQuantities();
        private SensorQuantities sensorQuantities2 = new SensorQuantities();

        public Box524074(CASSY cassy, int ab, bool labm)
            : base(cassy, ab, 524074, labm)
        {
            sensorQuantities.Add(QuantityS);
            sensorQuantities.Add(quantitySInMM = new S524074(this));
            // In labm mode, β in mm is never created, and sensorQuantities2 stays empty.
            if (labm)
            {
                quantityVInMM = new V524074(quantitySInMM);
            }
            else
            {
                sensorQuantities2.Add(QuantityBeta);
                sensorQuantities2.Add(quantityBetaInMM = new Beta524074(this));
            }
            AddConfiguration(quantitySInMM);
            if (labm)
            {
                AddConfiguration(quantitySInMM, quantityVInMM);
            }
            else
            {
                AddConfiguration(quantityBetaInMM);
            }
        }

        /// <summary>
        /// Refused, changing nothing, while either angle quantity is selected.
        /// </summary>
        public override bool ConvertQuantitiesToLabm()
        {
            // The check is skipped when quantityBetaInMM is null, which happens when the box is
            // already in labm mode.
            if (quantityBetaInMM != null && (quantityBetaInMM.Selected || QuantityBeta.Selected))
            {
                return false;
            }
            // QuantityBeta leaves the pairing list before the base conversion is attempted.
            sensorQuantities2.Remove(QuantityBeta);
            if (base.ConvertQuantitiesToLabm())
            {
                // β in mm is dropped only if it is not selected. Only then are the velocity in mm
                // and its configuration created, and the method returns true.
                if (!quantityBetaInMM.Selected)
                {
                    RemoveQuantity(quantityBetaInMM);
                    sensorQuantities2.Remove(quantityBetaInMM);
                    quantityBetaInMM = null;
                    quantityVInMM = new V524074(quantitySInMM);
                    AddConfiguration(quantitySInMM, quantityVInMM);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The mm quantities are removed before the base conversion and s in mm is added back
        /// afterwards, so s in mm follows the base quantities. The β pairing and its configurations
        /// are then rebuilt for LabX.
        /// </summary>
        protected override void BeginConvertToLabX()
        {
            RemoveQuantity(quantitySInMM);
            RemoveQuantity(quantityVInMM);
            base.BeginConvertToLabX();
            AddQuantity(quantitySInMM);
            sensorQuantities2.Add(QuantityBeta);
            sensorQuantities2.Add(quantityBetaInMM = new Beta524074(this));
            AddConfiguration(quantitySInMM);
            AddConfiguration(quantityBetaInMM);
        }

        protected override void EndConvertToLabX()
        {
            base.EndConvertToLabX();
            quantityVInMM = null;
        }

        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            // Indexes 12 and 13 resolve to the mm quantities; every other index is passed to the
            // base class.
            switch (quantityIndex)
            {
                case 12:
                    return QuantitySInMM;
                case 13:
                    return QuantityBetaInMM;
                default:
                    return base.GetCASSYQuantityFromOldIndexes(inputIndex, channelIndex, quantityIndex, rangeIndex);
            }
        }

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            // The two sockets are drawn using UsesSocketE and UsesSocketF as their state flags.
            g.DrawSensorS(SensorBoxValid);
            g.DrawSymbol(g.SocketS,SymbolStyle.Left,this);
            g.DrawSocket(g.SocketS1, Sockets.Din,UsesSocketE);
            g.DrawSocket(g.SocketS2, Sockets.Din,UsesSocketF);
            return g.SmallBox;
        }

        internal override bool Select(BoxGraphics g, Point pos, bool set)
        {
            // If no quantity is selected, QuantityLE is used. If the first selected quantity is
            // hidden, such as a derived velocity, the second one is used when available.
            CASSYQuantity quant = QuantityLE;
            if (SelectedQuantities.Count > 0)
            {
                quant = SelectedQuantities[0];
                if (!quant.Visible && SelectedQuantities.Count > 1)
                {
                    quant = SelectedQuantities[1];
                }
            }
            // A click nearer socket S1 chooses the E variant of a quantity, and any other click
            // chooses the F variant; quantities with no counterpart are selected unchanged. For
            // example, with S1.X = 0, S2.X = 40 and pos.X = 10, the distances are 10 and 30, so
            // the E side is chosen. This method always returns true.
            if (Math.Abs(pos.X - g.SocketS1.X) < Math.Abs(pos.X - g.SocketS2.X))
            {
                if (quant == QuantityLF)
                {
                    Select(QuantityLE, set);
                }
                else if (quant == QuantityNF)
                {
                    Select(QuantityNE, set);
                }
                else if (quant == QuantityTF)
                {
                    Select(QuantityTE, set);
                }
                else
                {
                    Select(quant, set);
                }
            }
            else
            {
                if (quant == QuantityLE)
                {
                    Select(QuantityLF, set);
                }
                else if (quant == QuantityNE)
                {
                    Select(QuantityNF, set);
                }
                else if (quant == QuantityTE)
                {
                    Select(QuantityTF, set);
                }
                else
                {
                    Select(quant, set);
                }
            }
            return true;
        }

        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // The two casts are independent, so an input matching both types runs both branches.
            var b0 = invalidInput as Box524032;
            var b1 = invalidInput as Box524033;
            if (b0 != null)
            {
                list.Convert(b0.QuantitySInMM, QuantitySInMM);
                list.Convert(b0.QuantityBetaInMM, QuantityBetaInMM);
            }
            if (b1 != null)
            {
                list.Convert(b1.QuantityN, QuantityN);
                list.Convert(b1.QuantityR, QuantityR);
            }
            // The Box524034 conversion runs last, whatever the input type, and receives null when
            // the cast fails.
            ConvertAllQuantitiesFrom(invalidInput as Box524034, list);
        }

        public override void InitializeSD(bool bmwMode)
        {
            try
            {
                // In bmwMode, SD0 is left out of the requested ranges. A CASSYException from
                // GetInput is caught and leaves the input unchanged.
                CASSY.GetInput(AB, CASSYRanges.SD1 | CASSYRanges.SD3 | CASSYRanges.SD2 | (bmwMode ? 0 : CASSYRanges.SD0));
            }
            catch (CASSYException)
            {
            }
        }

        private class S524074 : CASSYBmwQuantity<Box524074>
        {
            /// <summary>
            /// This returns the box's velocity in mm, which is null outside labm mode.
            /// </summary>
            public override CASSYQuantity QuantityV
            {
                get { return Input.QuantityVInMM; }
            }

            public S524074(Box524074 input)
                : base(input, WELVAVEX.Api.Properties.Resources.QuantityPath, "s")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1.0, 1.0, 0.5, 3, Units.Meter));
                Radius = 1;
            }

            /// <summary>
            /// When selected, the quantity requests the SD input in bmw mode before the base range
            /// setup runs.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    Input.InitializeSD(true);
                }
                base.InitRange();
            }
        }

        private class V524074 : CASSYDerivationQuantity, IRangeMax, IRange, IOrigin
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
                    if (value > 0)
                    {
                        Range.Min = -value;
                        Range.Max = value;
                    }
                }
            }

            #endregion

            public V524074(CASSYQuantity sourceQuantity)
                : base(sourceQuantity, WELVAVEX.Api.Properties.Resources.QuantityVelocity, "v")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -1.0, 1.0, 0.5, 2, Units.MeterPerSecond));
                Visible = false;
            }
        }

        private class Beta524074 : CASSYBmwQuantity<Box524074>, IRadius
        {
            public Beta524074(Box524074 input)
                : base(input, WELVAVEX.Api.Properties.Resources.QuantityPath, "&b")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -6.0, 6.0, 1, 2, Units.Radian));
                // Radius is 0.1 here, whereas the s-in-mm quantity uses 1. The single range spans
                // -6..6 rad.
                Radius = 0.1;
            }

            /// <summary>
            /// This follows the same selected-only SD initialization order as S524074.InitRange.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    Input.InitializeSD(true);
                }
                base.InitRange();
            }
        }
    }
}
