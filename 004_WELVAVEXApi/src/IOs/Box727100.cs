using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace WELVAVEX.Api.IOs
{
    public class Box727100 : CASSYIO
    {
        /// <summary>
        /// This box is offered only on the power-analyser, converter-controller and machine-test
        /// CASSY types.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            get { return GetCASSYTypesCollection(CASSYTypes.PowerAnalyser, CASSYTypes.ConverterController, CASSYTypes.MachineTest); }
        }

        #region public

        public Box727100(CASSY cassy, int ab)
            : base(cassy, ab, 0)
        {
            quantityU = new U727100(this);
            quantityI = new I727100(this);
            quantityPhiUI = new PhiUI727100(this);
            quantityP = new P727100(this);
            quantityF = new F727100(this);
            quantityPhiU = new PhiU727100(this);
            AddConfiguration(new[] { quantityU });
            AddConfiguration(new[] { quantityI });
            AddConfiguration(new[] { quantityU, quantityI });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI });
            AddConfiguration(new[] { quantityU, quantityI, quantityP });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityP });
            AddConfiguration(new[] { quantityU, quantityF });
            AddConfiguration(new[] { quantityU, quantityI, quantityF });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityF });
            AddConfiguration(new[] { quantityU, quantityI, quantityP, quantityF });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityP, quantityF });
            AddConfiguration(new[] { quantityU, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityP, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityP, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityF, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityF, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityF, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityP, quantityF, quantityPhiU });
            AddConfiguration(new[] { quantityU, quantityI, quantityPhiUI, quantityP, quantityF, quantityPhiU });
        }

        public CASSYQuantity QuantityU { get { return quantityU; } }
        public CASSYQuantity QuantityI { get { return quantityI; } }
        public CASSYQuantity QuantityPhiUI { get { return quantityPhiUI; } }
        public CASSYQuantity QuantityP { get { return quantityP; } }
        public CASSYQuantity QuantityF { get { return quantityF; } }
        public CASSYQuantity QuantityPhiU { get { return quantityPhiU; } }

        /// <summary>
        /// Shared base for the voltage and current channels: input inversion, signal filter,
        /// phase-correction delta, XML persistence and the range bits sent to the device.
        /// </summary>
        public class UI727100 : CASSYQuantity<Box727100>, IFilterDelta, IPersistent
        {
            public UI727100(Box727100 input, string name, string symbol) : base(input, name, symbol) { }

            #region Filter-Delta

            /// <summary>
            /// Each change re-runs InitRange, so the device range immediately carries or drops the
            /// inversion bit.
            /// </summary>
            public bool InvertInput
            {
                get { return invertInput; }
                set
                {
                    invertInput = value;
                    InitRange();
                }
            }

            public bool Filter
            {
                get { return Input.Filter; }
                set
                {
                    Input.Filter = value;
                    InitRange();
                }
            }

            /// <summary>
            /// Forwards to the box's Delta, which only input A stores; every other box reads and
            /// writes input A's value.
            /// </summary>
            public double Delta
            {
                get { return Input.Delta; }
                set { Input.Delta = value; }
            }

            #endregion

            public override int AB { get { return 0; } }
            public override bool MeasurementOriginOfInput { get { return true; } }
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public override System.Collections.ObjectModel.ReadOnlyCollection<WELVAVEX.Components.IQuantity> SiblingQuantities
            {
                get { return Input.GetSiblingQuantities(); }
            }

            #region IPersistent

            /// <summary>
            /// Does nothing, so the stream-reader form of persistence restores none of these
            /// settings.
            /// </summary>
            public void ReadAttributes(AnsiStreamReader reader, bool addedLine) { }

            /// <summary>
            /// Assigns through the properties rather than the fields, so reading invert or filter
            /// also re-runs InitRange. Attribute names not listed are ignored.
            /// </summary>
            public virtual void ReadAttribute(XmlReader xml)
            {
                switch (xml.Name)
                {
                    case "invertinput":
                        InvertInput = xml.ReadContentAsBoolean();
                        break;
                    case "filter":
                        Filter = xml.ReadContentAsBoolean();
                        break;
                    case "delta":
                        Delta = xml.ReadContentAsDouble();
                        break;
                }
            }

            /// <summary>
            /// Writes only values that differ from their defaults (false, false, 0.0), so a plain
            /// channel produces no extra attributes.
            /// </summary>
            public virtual void WriteAttributes(XmlWriter xml)
            {
                if (InvertInput)
                    xml.WriteAttributeString("invertinput", XmlConvert.ToString(InvertInput));
                if (Filter)
                    xml.WriteAttributeString("filter", XmlConvert.ToString(Filter));
                if (Delta != 0.0)
                    xml.WriteAttributeString("delta", XmlConvert.ToString(Delta));
            }
            #endregion

            /// <summary>
            /// Rebuilds the device range word for a selected channel. Overrange-protection
            /// disabling is always cleared. SD2 is set when the input is inverted and cleared
            /// otherwise. The offset-correction flag from offsetDisabled is OR-ed in. A
            /// CASSYException from the device is swallowed, so the box's input range and P's range
            /// are still initialised afterwards. P's range is refreshed even when this channel is
            /// not selected.
            /// </summary>
            internal override void InitRange()
            {
                base.InitRange();
                if (Selected)
                {
                    try
                    {
                        CASSYRanges offsetCR = offsetDisabled;
                        if (InvertInput)
                            Range.SetRange((Range.Range1 & ~CASSYRanges.DisableOverrangeProtection) | CASSYRanges.SD2 | offsetCR);
                        else
                            Range.SetRange((Range.Range1 & ~CASSYRanges.DisableOverrangeProtection & ~CASSYRanges.SD2) | offsetCR);
                        // Only CASSYs implementing IPowerAnalyser take a signal-filter setting; on
                        // others the filter is kept but not sent.
                        IPowerAnalyser cassy = CASSY as IPowerAnalyser;
                        if (cassy != null) cassy.SetSignalFilter(Range.Range1, Filter);
                    }
                    catch (CASSYException) { }
                    Input.InitInputRange();
                }
                Input.InitPRange();
            }

            /// <summary>
            /// Offset correction is disabled for the whole oscilloscope run. The flag must be set
            /// before InitRange so that the range written to the device includes it.
            /// </summary>
            internal override void InitOscilloscope(double timeInterval, int pretriggerValueCount, int oscilloscopeValueCount)
            {
                offsetDisabled = CASSYRanges.PowerAnalyserDisableOffsetCorrection;
                InitRange();
                base.InitOscilloscope(timeInterval, pretriggerValueCount, oscilloscopeValueCount);
            }

            /// <summary>
            /// Offset correction is re-enabled only after the base stop has run, and InitRange then
            /// writes the cleared flag back to the device.
            /// </summary>
            internal override void StopMeasurement()
            {
                base.StopMeasurement();
                offsetDisabled = CASSYRanges.None;
                InitRange();
            }

            private bool invertInput;

            /// <summary>
            /// Either None or PowerAnalyserDisableOffsetCorrection; it is OR-ed into every range
            /// word built by InitRange.
            /// </summary>
            private CASSYRanges offsetDisabled = CASSYRanges.None;
        }

        public class U727100 : UI727100, IRmsMeasurement, IAutoRange, ICalibration
        {
            public U727100(Box727100 input)
                : base(input, Properties.Resources.QuantityVoltage, "U")
            {
                // Maps the box position 0–3 to the device input flag; any other value leaves no
                // input bit set.
                CASSYRanges ir = CASSYRanges.None;
                switch (Input.AB)
                {
                    case 0: ir = CASSYRanges.PowerAnalyserInputA; break;
                    case 1: ir = CASSYRanges.PowerAnalyserInputB; break;
                    case 2: ir = CASSYRanges.PowerAnalyserInputC; break;
                    case 3: ir = CASSYRanges.PowerAnalyserInputD; break;
                }
                // The four voltage ranges come in pairs that share a hardware range flag: indices
                // 0 and 1 use the 1000 V range, 2 and 3 the 100 V range. The odd index of each
                // pair is the narrower display range on the same hardware.
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyser1000V | ir, 1, -1000, 1000, 500, 1, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyser1000V | ir, 1, -360, 360, 100, 1, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyser100V | ir, 1, -100, 100, 50, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyser100V | ir, 1, -36, 36, 10, 2, Units.Volt));
                // Starts on ±360 V and RMS.
                RangeIndex = 1;
                Measurement = Measurement.Rms;
                // Any change of U's measurement mode or origin recomputes P's mode and origin.
                this.MeasurementChanged += U727100_MeasurementOriginChanged;
                this.OriginChanged += U727100_MeasurementOriginChanged;
            }

            private void U727100_MeasurementOriginChanged(object sender, EventArgs e)
            {
                Input.InitPMeasurementOrigin();
            }

            internal override void SetMeasuredValue()
            {
                PhiU727100 pPhiU = Input.QuantityPhiU as PhiU727100;
                if (pPhiU != null) pPhiU.SetMeasuredFrequencyPhaseUU();
                CASSYQuantity pU = Input.QuantityU;
                CASSYQuantity pI = Input.QuantityI;
                if (pU.Selected && pI.Selected && 
                    pU.Measurement == Measurement.Rms &&
                    pI.Measurement == Measurement.Rms)
                {
                    // pending marks a running attempt; the timeout starts only on the first
                    // attempt after a success, so repeated failures measure time from the first
                    // failure.
                    if (!pending) { pending = true; StartTimeout(); }
                    P727100 pP = Input.QuantityP as P727100;
                    PhiUI727100 pPhiUI = Input.QuantityPhiUI as PhiUI727100;
                    try
                    {
                        RmsPower r = CASSY.GetRmsPowerInput(pU.AB,
                            pU.Range.Range1, pI.Range.Range1);
                        pU.OverRange = CASSY.OverRange;
                        pU.UnderRange = CASSY.UnderRange;
                        // Even range indices (0 and 2) are the wider range of each hardware pair,
                        // so they use the device's UnderRange3 flag instead of the normal
                        // under-range flag.
                        if ((pU.RangeIndex % 2) == 0) pU.UnderRange = CASSY.UnderRange3;
                        pI.OverRange = CASSY.OverRangeB;
                        pI.UnderRange = CASSY.UnderRangeB;
                        if ((pI.RangeIndex % 2) == 0) pI.UnderRange = CASSY.UnderRangeB3;
                        // The RMS values are scaled by each range's BoxScale and made non-negative
                        // with Math.Abs.
                        pU.MeasuredValue = Math.Abs(pU.Range.BoxScale * r.RmsA);
                        pI.MeasuredValue = Math.Abs(pI.Range.BoxScale * r.RmsB);
                        if (pP.Selected)
                        {
                            // With no delta, P uses the device's PowerAB directly. Otherwise P is
                            // rebuilt as RmsA·RmsB·cos(φUI − Delta)/√3, with the phase difference
                            // converted from degrees to radians. For example, RmsA = 1, RmsB = 1,
                            // φUI = 30 and Delta = 30 give cos 0 = 1, so v = 1/√3 ≈ 0.577 before
                            // P's scaling.
                            double v = Delta != 0.0 ?
                                r.RmsA * r.RmsB * Math.Cos(0.017453292519943295 * (pPhiUI.MeasuredValue - Delta)) / Math.Sqrt(3) :
                                r.PowerAB;
                            pP.SetMeasuredValue(pU, pI, v);
                        }
                        pending = false;
                    }
                    catch (CASSYException)
                    {
                        if (!IsTimeout(0.9 + CASSY.MeanTime)) return;
                        pending = false;
                        MeasuredValue = Double.NaN;
                        pU.MeasuredValue = Double.NaN;
                        pI.MeasuredValue = Double.NaN;
                        if (pP.Selected)
                            pP.MeasuredValue = Double.NaN;
                    }
                }
                else
                {
                    // Outside the joint RMS case, U is measured on its own like any other
                    // quantity.
                    base.SetMeasuredValue();
                    if ((RangeIndex % 2) == 0) UnderRange = CASSY.UnderRange3;
                }
            }

            /// <summary>
            /// Adds the analog-trigger and fast-oscilloscope bits of channel 1 plus 4 times the box
            /// position; for example, box 2 adds 8.
            /// </summary>
            public override TriggerBits TriggerBits
            {
                get { return TriggerBits.AnalogTriggerChannel1 | TriggerBits.FastOscilloscopeChannel1 |
                    (TriggerBits)(4 * Input.AB); }
            }

            /// <summary>
            /// Each box takes two oscilloscope channel bits, so U1 is shifted by 2·AB; for example,
            /// box 1 shifts it left by 2.
            /// </summary>
            public override OscilloscopeChannels OscilloscopeChannel
            {
                get { return (OscilloscopeChannels)((int)OscilloscopeChannels.U1 << (2 * Input.AB)); }
            }

            private bool pending;
        }

        /// <summary>
        /// Current channel. In the joint RMS case its value is written by the voltage channel.
        /// </summary>
        public class I727100 : UI727100, IRmsMeasurement, IAutoRange, ICalibration
        {
            public I727100(Box727100 input)
                : base(input, Properties.Resources.QuantityCurrent, "I")
            {
                CASSYRanges ir = CASSYRanges.None;
                switch (Input.AB)
                {
                    case 0: ir = CASSYRanges.PowerAnalyserInputA; break;
                    case 1: ir = CASSYRanges.PowerAnalyserInputB; break;
                    case 2: ir = CASSYRanges.PowerAnalyserInputC; break;
                    case 3: ir = CASSYRanges.PowerAnalyserInputD; break;
                }
                // Pairs as for voltage: indices 0 and 1 use the 25 A flag, indices 2 and 3 share a
                // second flag, and odd indices are the narrower display range.
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyser25A | ir, 1, -24, 24, 10, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyser25A | ir, 1, -10, 10, 5, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyserInputA | ir, 1, -2.4, 2.4, 1, 4, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.PowerAnalyserInputA | ir, 1, -1, 1, 0.5, 4, Units.Ampere));
                // Starts on ±10 A and RMS.
                RangeIndex = 1;
                Measurement = Measurement.Rms;
                this.MeasurementChanged += I727100_MeasurementOriginChanged;
                this.OriginChanged += I727100_MeasurementOriginChanged;
            }

            private void I727100_MeasurementOriginChanged(object sender, EventArgs e)
            {
                Input.InitPMeasurementOrigin();
            }

            /// <summary>
            /// In the joint RMS case I's value is set by U, so this returns without touching the
            /// device.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                CASSYQuantity pU = Input.QuantityU;
                CASSYQuantity pI = Input.QuantityI;
                if (pU.Selected && pI.Selected &&
                    pU.Measurement == Measurement.Rms &&
                    pI.Measurement == Measurement.Rms)
                    // calculation in U
                    return;
                else
                {
                    base.SetMeasuredValue();
                    if ((RangeIndex % 2) == 0) UnderRange = CASSY.UnderRange3;
                }
            }

            /// <summary>
            /// Unlike U, the current channel sets no analog-trigger bit, so it can only be a fast
            /// oscilloscope channel.
            /// </summary>
            public override TriggerBits TriggerBits
            {
                get { return TriggerBits.FastOscilloscopeChannel1 |
                    (TriggerBits)(4 * Input.AB); }
            }

            public override OscilloscopeChannels OscilloscopeChannel
            {
                get { return (OscilloscopeChannels)((int)OscilloscopeChannels.I1 << (2 * Input.AB)); }
            }
        }
        #endregion

        #region internal

        internal override System.Drawing.Rectangle DrawGraphic(BoxGraphics g)
        {
            g.DrawSymbol(g.FullCenter - g.Y25mmDiv2 + g.Y19mmDiv2 - new Size(0, 1), SymbolStyle.Top, SelectedQuantities.Count > 0 ? this : null);
            g.DrawSocket(g.FullCenter - g.X25mmDiv2 - g.Y25mmDiv2, Sockets.Red4mm, SelectedQuantities.Count > 0);
            g.DrawSocket(g.FullCenter + g.X25mmDiv2 - g.Y25mmDiv2, Sockets.Red4mm, QuantityI.Selected);
            g.DrawSocket(g.FullCenter - g.X25mmDiv2 + g.Y25mmDiv2, Sockets.Blue4mm, QuantityU.Selected);
            g.DrawSocket(g.FullCenter + g.X25mmDiv2 + g.Y25mmDiv2, Sockets.Blue4mm, QuantityU.Selected);
            return g.FullRect;
        }

        /// <summary>
        /// Clicks left of the centre or beyond the centre in Y select U; the remaining quadrant
        /// selects I. It always reports the click as handled.
        /// </summary>
        internal override bool Select(BoxGraphics g, Point pos, bool set)
        {
            if (pos.X < g.FullCenter.X || pos.Y > g.FullCenter.Y) Select(QuantityU, set);
            else Select(QuantityI, set);
            return true;
        }

        /// <summary>
        /// Registering first makes this box visible to GetInput and the sibling-list rebuild;
        /// visibility is then recomputed for all boxes on the same CASSY.
        /// </summary>
        internal override void OnAddedToCASSYIOs(bool translating)
        {
            myInputs.Add(this);
            AddVectorQuantitities();
            SetPhiUUVisible(translating);
        }

        /// <summary>
        /// Unregisters and clears sibling caches before recomputing visibility, so no other box
        /// still finds this input.
        /// </summary>
        internal override void OnRemovedFromCASSYIOs(bool translating)
        {
            myInputs.Remove(this);
            RemoveVectorQuantities();
            SetPhiUUVisible(translating);
        }

        /// <summary>
        /// Re-runs visibility with translating false, so derived quantities left selected during
        /// translation but no longer visible are now unselected.
        /// </summary>
        internal override void OnTranslateComplete()
        {
            SetPhiUUVisible(false);
        }

        /// <summary>
        /// Every box's cached sibling list is cleared, because the shared vector list has changed
        /// for all of them.
        /// </summary>
        private void AddVectorQuantitities()
        {
            myVectorQuantities.Add(QuantityU);
            myVectorQuantities.Add(QuantityI);
            myVectorQuantities.Add(QuantityPhiUI);
            myVectorQuantities.Add(QuantityPhiU);
            foreach (Box727100 input in myInputs) input.siblingQuantities = null;
            siblingQuantities = null;
        }

        private void RemoveVectorQuantities()
        {
            myVectorQuantities.Remove(QuantityU);
            myVectorQuantities.Remove(QuantityI);
            myVectorQuantities.Remove(QuantityPhiUI);
            myVectorQuantities.Remove(QuantityPhiU);
            foreach (Box727100 input in myInputs) input.siblingQuantities = null;
            siblingQuantities = null;
        }

        /// <summary>
        /// Filters the shared vector list down to quantities on the same CASSY, so all boxes on one
        /// device see the same siblings.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<WELVAVEX.Components.IQuantity> GetSiblingQuantities()
        {
            // Built once and cached; the cache is cleared whenever an input is added or removed.
            if (siblingQuantities == null)
            {
                var list = new List<WELVAVEX.Components.IQuantity>();
                foreach (var q in myVectorQuantities)
                {
                    if (q.CASSY == CASSY)
                        list.Add(q);
                }
                siblingQuantities = new System.Collections.ObjectModel.ReadOnlyCollection<WELVAVEX.Components.IQuantity>(list);
            }
            return siblingQuantities;
        }
        private System.Collections.ObjectModel.ReadOnlyCollection<WELVAVEX.Components.IQuantity> siblingQuantities = null; // null:dirty

        /// <summary>
        /// Shared by all instances across every CASSY; lookups filter by CASSY and AB.
        /// </summary>
        private static List<Box727100> myInputs = new List<Box727100>();

        private static List<CASSYQuantity> myVectorQuantities = new List<CASSYQuantity>();

        /// <summary>
        /// Input A is the box at position 0 on the same CASSY; null when none is registered.
        /// </summary>
        private Box727100 InputA { get { return GetInput(0); } }

        internal Box727100 GetInput(int ab)
        {
            return GetInput(CASSY, ab);
        }

        /// <summary>
        /// Linear search through the registered inputs in registration order; returns null if no
        /// box matches the CASSY and position.
        /// </summary>
        internal static Box727100 GetInput(CASSY cassy, int ab)
        {
            foreach (Box727100 input in myInputs)
                if (input.CASSY == cassy && input.AB == ab)
                    return input;
            return null;
        }

        /// <summary>
        /// The first registered box on this CASSY whose U is selected and whose measurement is RMS
        /// or AC. Only that box's voltage adapts the CASSY mean time.
        /// </summary>
        private CASSYQuantity FirstSelectedRmsVoltage
        {
            get
            {
                foreach (Box727100 input in myInputs)
                {
                    if (input.CASSY == CASSY && input.QuantityU.Selected)
                        if (input.Measurement == Measurement.Rms || input.Measurement == Measurement.AC)
                            return input.QuantityU;
                }
                return null;
            }
        }

        private void SetPhiUUVisible(bool translating)
        {
            int vCount = 0, rCount = 0;
            if (QuantityU != null)
            {
                if (QuantityU.Selected)
                {
                    ++vCount;
                    if (QuantityU.Measurement == Measurement.Rms) ++rCount;
                }
            }
            if (QuantityI != null)
            {
                if (QuantityI.Selected)
                {
                    ++vCount;
                    if (QuantityI.Measurement == Measurement.Rms) ++rCount;
                }
            }
            if (QuantityP != null)
            {
                QuantityP.Visible = (vCount == 2);
                if (!QuantityP.Visible) QuantityP.Selected = false;
            }
            if (QuantityPhiUI != null)
            {
                QuantityPhiUI.Visible = (rCount == 2);
                if (!QuantityPhiUI.Visible) QuantityPhiUI.Selected = false;
            }
            if (QuantityF != null)
            {
                QuantityF.Visible = QuantityU.Selected;
                if (!QuantityF.Visible) QuantityF.Selected = false;
            }
            // A box shows its U–U phase only if its own U and input A's U are both selected and it
            // is not input A. While translating, the selection is kept even when hidden.
            foreach (Box727100 input in myInputs)
            {
                if (input.CASSY == CASSY && input.InputA != null)
                {
                    input.QuantityPhiU.Visible = (input.QuantityU.Selected && input.InputA.QuantityU.Selected && input != input.InputA);
                    if (!translating && !input.QuantityPhiU.Visible) input.QuantityPhiU.Selected = false;
                }
            }
        }

        protected override void OnQuantitySelected(CASSYQuantity quantity)
        {
            if (quantity == QuantityPhiUI)
                Measurement = Measurement.Rms;
            base.OnQuantitySelected(quantity);
        }

        protected override void OnMeasurementChanged()
        {
            base.OnMeasurementChanged();
            if (Measurement != Measurement.Rms) Unselect(QuantityPhiUI);
        }

        private void InitPMeasurementOrigin()
        {
            P727100 pP = QuantityP as P727100;
            if (pP != null) pP.InitMeasurementOrigin();
        }

        private void InitPRange()
        {
            CASSYQuantity pP = QuantityP;
            if (pP != null) pP.InitRange();
        }

        /// <summary>
        /// Empty hook called from the channel InitRange after the device range is set; subclasses
        /// can extend range setup here.
        /// </summary>
        protected virtual void InitInputRange() { }

        #endregion

        #region private

        private CASSYQuantity quantityU;
        private CASSYQuantity quantityI;
        private CASSYQuantity quantityPhiUI;
        private CASSYQuantity quantityP;
        private CASSYQuantity quantityF;
        private CASSYQuantity quantityPhiU;
        private bool filter;
        private double delta;

        private bool Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        /// <summary>
        /// Only input A stores the delta. Other boxes read 0.0 when no input A exists, and their
        /// writes are then ignored.
        /// </summary>
        private double Delta
        {
            get
            {
                if (AB != 0)
                    return InputA != null ? InputA.Delta : 0.0;
                return delta;
            }
            set
            {
                if (AB == 0)
                    delta = value;
                else if (InputA != null)
                    InputA.Delta = value;
            }
        }

        private class P727100 : CASSYQuantity<Box727100>, IAutoRange, IRangeMax
        {
            public double RangeMax
            {
                get
                {
                    return Range.Max;
                }
                // Non-positive values are ignored. Otherwise the range becomes symmetric with a
                // precision of a hundredth of its width; for example, 50 gives −50…50.
                set
                {
                    if (value > 0)
                    {
                        Range.Min = -value;
                        Range.Max = value;
                        Range.Precision = Range.Width / 100.0;
                    }
                }
            }

            public P727100(Box727100 input)
                : base(input, Properties.Resources.QuantityActivePower, "P")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 10, 5, 1, Units.Watt));
            }

            /// <summary>
            /// P is DC if either channel is DC, otherwise AC. Equal Normal or equal Right origins
            /// give Normal, a Normal/Right mix gives Middle, and any other combination gives Right.
            /// </summary>
            internal void InitMeasurementOrigin()
            {
                CASSYQuantity pU = Input.QuantityU;
                CASSYQuantity pI = Input.QuantityI;
                this.Measurement = (pU.Measurement == Measurement.DC || pI.Measurement == Measurement.DC) ?
                    Measurement.DC : Measurement.AC;
                if (pU.Origin == Origin.Normal && pI.Origin == Origin.Normal ||
                    pU.Origin == Origin.Right && pI.Origin == Origin.Right)
                    this.Origin = Origin.Normal;
                else if (pU.Origin == Origin.Normal && pI.Origin == Origin.Right ||
                    pU.Origin == Origin.Right && pI.Origin == Origin.Normal)
                    this.Origin = Origin.Middle;
                else
                    this.Origin = Origin.Right;
            }

            internal override void InitRange()
            {
                base.InitRange();
                CASSYQuantity pU = Input.QuantityU;
                CASSYQuantity pI = Input.QuantityI;
                InitMeasurementOrigin();
                AutoRange = pU.AutoRange || pI.AutoRange;
                string unit = Units.Watt;
                int dec = pU.Range.Dec + pI.Range.Dec - 4;
                double f = Math.Abs(1 / pU.Range.BoxScale / pI.Range.BoxScale);
                if (dec <= 0)
                {
                    f /= 1000;
                    dec += 3;
                    unit = Units.Kilo + Units.Watt;
                }
                this.pFactor = f;
                var me = pFactor * pU.Range.Max * pI.Range.Max;
                // The mark step is 10·pFactor·Uscale·Iscale, snapped onto a 1/2/5 raster. Steps of
                // 1000…0.1 are multiplied by 5 and steps of 250…0.025 by 2; for example, 10
                // becomes 50 and 25 becomes 50. Any other value is used as is.
                var bm = 10 * pFactor * pU.Range.Scale * pI.Range.Scale;
                // bm to "1/2/5" raster
                if (bm == 1000 || bm == 100 || bm == 10 || bm == 1 || bm == 0.1) bm *= 5;
                if (bm == 250 || bm == 25 || bm == 2.5 || bm == 0.25 || bm == 0.025) bm *= 2;
                // force to run SetMeasuredValue outside here
                if (Range.SetRange(-me, me, bm, dec, unit))
                    MeasuredValue = Double.NaN;
            }

            internal override void SetMeasuredValue()
            {
                CASSYQuantity pU = Input.QuantityU;
                CASSYQuantity pI = Input.QuantityI;
                if (pU.Selected && pI.Selected && 
                    pU.Measurement == Measurement.Rms &&
                    pI.Measurement == Measurement.Rms)
                    // calculation in U
                    return;
                try
                {
                    RmsPower r = CASSY.GetRmsPowerInput(pU.AB,
                        pU.Range.Range1, pI.Range.Range1);
                    double v = r.PowerAB;
                    SetMeasuredValue(pU, pI, v);
                }
                catch { ; } // no problem here
                if (Double.IsNaN(pU.MeasuredValue) || Double.IsNaN(pI.MeasuredValue))
                    MeasuredValue = Double.NaN;
            }

            /// <summary>
            /// Converts a raw device power into display units by applying both channels' BoxScale
            /// and the kW/W factor from InitRange.
            /// </summary>
            internal void SetMeasuredValue(CASSYQuantity U, CASSYQuantity I, double value)
            {
                MeasuredValue = pFactor * value * U.Range.BoxScale * I.Range.BoxScale;
            }

            internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
            {
                CASSYQuantity pU = Input.QuantityU;
                CASSYQuantity pI = Input.QuantityI;
                if (pU.Selected && pI.Selected && !(Input.Delta != 0.0))
                {
                    int maxValueCount = Math.Min(pU.values.Count, pI.values.Count);
                    for (int i = values.Count; i < maxValueCount; ++i)
                        values.Add(pFactor * pU.values[i] * pI.values[i]);
                }
                return OscilloscopeStates.Stopped;
            }

            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public override bool IsAnalogTriggerChannel { get { return false; } }
            private double pFactor;
        }

        private class PhiUI727100 : CASSYQuantity<Box727100>, IPhase
        {
            public PhiUI727100(Box727100 input)
                : base(input, Properties.Resources.QuantityPhaseShift, "&j")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -180, 180, 90, 1, Units.Degree));
            }

            /// <summary>
            /// Shares the pending and timeout pattern with U: errors keep the old phase until the
            /// timeout and then set it to NaN. Without an IPowerAnalyser, no value is written.
            /// </summary>
            internal override void SetMeasuredValue()
            {
                if (!pending) { pending = true; StartTimeout(); }
                try
                {
                    IPowerAnalyser cass = CASSY as IPowerAnalyser;
                    if (cass != null)
                        MeasuredValue = cass.GetFrequencyPhase(Input.QuantityI.Range.Range1, Input.QuantityU.Range.Range1).Phase;
                    pending = false;
                }
                catch (CASSYException)
                {
                    if (!IsTimeout(0.9 + CASSY.MeanTime)) return;
                    pending = false;
                    MeasuredValue = Double.NaN;
                }
            }

            /// <summary>
            /// The phase is not sampled. It is padded with zeros to the length of the first
            /// selected quantity, which must exist.
            /// </summary>
            internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
            {
                for (int i = values.Count; i < Input.SelectedQuantities[0].Values.Count; ++i)
                    values.Add(0);
                return OscilloscopeStates.Stopped;
            }

            public bool IsPhaseU { get { return false; } }
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public override bool IsAnalogTriggerChannel { get { return false; } }
            public override bool HasConstantFastOscilloscopeValues { get { return true; } }
            public override System.Collections.ObjectModel.ReadOnlyCollection<WELVAVEX.Components.IQuantity> SiblingQuantities
            {
                get { return Input.GetSiblingQuantities(); }
            }

            private bool pending = false;
        }

        /// <summary>
        /// Frequency has no measurement of its own; its value is written by PhiU727100 from U's
        /// measuring pass.
        /// </summary>
        private class F727100 : CASSYQuantity<Box727100>
        {
            public F727100(Box727100 input)
                : base(input, Properties.Resources.QuantityFrequency, "f")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 100, 50, 3, Units.Hertz));
            }

            internal override void SetMeasuredValue() { }

            /// <summary>
            /// Repeats the current frequency as a constant trace, up to the sample count of the
            /// first selected quantity.
            /// </summary>
            internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
            {
                for (int i = values.Count; i < Input.SelectedQuantities[0].Values.Count; ++i)
                    values.Add(MeasuredValue);
                return OscilloscopeStates.Stopped;
            }

            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public override bool IsAnalogTriggerChannel { get { return false; } }
            public override bool HasConstantFastOscilloscopeValues { get { return true; } }
        }

        /// <summary>
        /// Phase between this box's voltage and input A's voltage; one device call also yields the
        /// frequency.
        /// </summary>
        private class PhiU727100 : CASSYQuantity<Box727100>, IPhase
        {
            public PhiU727100(Box727100 input)
                : base(input, Properties.Resources.QuantityPhaseShift, "&j_U_")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -180, 180, 90, 1, Units.Degree));
            }

            /// <summary>
            /// Reached from U's SetMeasuredValue. The phase is stored negated, and F and the U–U
            /// phase are written only if selected. No device call is made when input A is missing.
            /// </summary>
            public void SetMeasuredFrequencyPhaseUU()
            {
                if (!pending) { pending = true; StartTimeout(); }
                try
                {
                    IPowerAnalyser cass = CASSY as IPowerAnalyser;
                    if (cass != null && Input.InputA != null)
                    {
                        FrequencyPhase f = cass.GetFrequencyPhase(Input.QuantityU.Range.Range1, Input.InputA.QuantityU.Range.Range1);
                        if (Input.QuantityF.Selected) Input.QuantityF.MeasuredValue = f.Frequency;
                        if (Input.QuantityPhiU.Selected) Input.QuantityPhiU.MeasuredValue = -f.Phase;
                        if (Input.FirstSelectedRmsVoltage == Input.QuantityU)
                        {
                            // Only adapt the mean time when the voltage is above 1 % of its range
                            // maximum; otherwise fall back to 0.1 s.
                            if (Input.QuantityU.MeasuredValue > Input.QuantityU.Range.Max / 100) // filter aliasing
                            {
                                // Picks the shortest whole number of periods, at least 5, that
                                // lasts 0.09 s or more while staying below 0.131 s. At 50 Hz: n
                                // runs 1→5, and dt = 5/50 = 0.1 s. At 60 Hz: n reaches 6, and dt =
                                // 0.1 s. At 5 Hz: 2/5 = 0.4 s already exceeds 0.131, so the loop
                                // never runs, dt = 0.2, and the mean time falls back to 0.1 s.
                                double t = f.Frequency;
                                int n = 1;
                                double dt = (double)n / t;
                                while ((n < 5 || dt < 0.09) && ((n + 1) / t) < 0.131)
                                    dt = (double)(++n) / t;
                                CASSY.MeanTime = dt < 0.131 ? dt : 0.1;
                            }
                            else
                                CASSY.MeanTime = 0.1;
                        }
                    }
                    pending = false;
                }
                catch (CASSYException)
                {
                    // After the timeout, F and the U–U phase become NaN while U's own values are
                    // handled separately by its caller.
                    if (!IsTimeout(0.9 + CASSY.MeanTime)) return;
                    pending = false;
                    if (Input.QuantityF.Selected) Input.QuantityF.MeasuredValue = Double.NaN;
                    if (Input.QuantityPhiU.Selected) Input.QuantityPhiU.MeasuredValue = Double.NaN;
                }
            }

            internal override void SetMeasuredValue() { }

            /// <summary>
            /// Pads the trace with the last measured phase, like frequency.
            /// </summary>
            internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
            {
                for (int i = values.Count; i < Input.SelectedQuantities[0].Values.Count; ++i)
                    values.Add(MeasuredValue);
                return OscilloscopeStates.Stopped;
            }

            public bool IsPhaseU { get { return true; } }
            public override string Symbol
            {
                get { return base.Symbol.Remove(4, 2); }
            }
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public override bool IsAnalogTriggerChannel { get { return false; } }
            public override bool HasConstantFastOscilloscopeValues { get { return true; } }
            public override System.Collections.ObjectModel.ReadOnlyCollection<WELVAVEX.Components.IQuantity> SiblingQuantities
            {
                get { return Input.GetSiblingQuantities(); }
            }

            private bool pending = false;
        }

        #endregion
    }
}
