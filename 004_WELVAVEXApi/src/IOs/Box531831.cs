/*
 * Models a measuring box on one device type with a low-voltage input, a separate 115/230 V mains
 * voltage input, current, active power, cos φ and a switchable relay output. Each quantity is a
 * nested class holding its own range table, and voltage and current range setup calls back into
 * the box to rebuild the power range, which depends on both. At measurement time the current
 * quantity is the hub: after its own reading it fetches one RMS-power result from the device and
 * pushes values into voltage, power and cos φ. Power and cos φ have empty parameterless update
 * methods and get their values only this way. The box also registers the allowed quantity
 * combinations, draws the active sockets and reacts to measurement-mode changes by resizing top
 * ranges and dropping cos φ outside RMS.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents the 531 831 output/input box.
    /// </summary>
    public class Box531831 : CASSYIO
    {
        #region Input quantities
        CASSYQuantity quantityU;
        /// <summary>
        /// Gets the voltage quantity.
        /// </summary>
        /// <value>The voltage quantity.</value>
        public CASSYQuantity QuantityU { get { return quantityU; } }

        /// <summary>
        /// Is needed to measure sources with voltages in the range of 115V or 230V (only RMS measurement is possible).
        /// The other input channel U cannot be used in this case to measure the voltage.
        /// </summary>
        CASSYQuantity quantityU230V;
        /// <summary>
        /// Gets the voltage quantity with higher measurement range, e.g. for devices with AC power input.
        /// </summary>
        /// <value>The voltage quantity with higher measurement range.</value>
        public CASSYQuantity QuantityU230V { get { return quantityU230V; } }
        CASSYQuantity quantityI;
        public CASSYQuantity QuantityI { get { return quantityI; } }
        CASSYQuantity quantityCosPhi;
        public CASSYQuantity QuantityCosPhi { get { return quantityCosPhi; } }
        CASSYQuantity quantityP;
        public CASSYQuantity QuantityP { get { return quantityP; } }
        #endregion
        #region Output quantities
        CASSYQuantity quantityR;
        public CASSYQuantity QuantityR { get { return quantityR; } }
        #endregion

        public override string SensorBoxName { get { return ""; } }
        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return GetCASSYTypesCollection(CASSYTypes.Jwm); } }

        internal override double DefaultOscilloscopeInterval { get { return 0.0001; } }
        internal override double DefaultOscilloscopeTime { get { return 0.1; } }

        /// <summary>
        /// Voltage quantity of the low-voltage input with twelve display ranges, two per hardware
        /// range, from ±360 V down to ±1.5 mV. Index 3 (±15 V on the 50 V hardware range) is the
        /// default, and measurement starts as RMS.
        /// </summary>
        class U531831 : CASSYQuantity<Box531831>, IAutoRange, IRmsMeasurement
        {
            public override bool MeasurementOriginOfInput { get { return true; } }
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public U531831(Box531831 input) : base(input, Resources.QuantityVoltage, "U")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm250V, 1, -360, 360, 100, 1, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm250V, 1, -150, 150, 50, 1, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm50V, 1, -50, 50, 10, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm50V, 1, -15, 15, 5, 2, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm5V, 1, -5, 5, 1, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm5V, 1, -1.5, 1.5, 0.5, 3, Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0V5, 1000, -500, 500, 100, 1, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0V5, 1000, -150, 150, 50, 1, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0V05, 1000, -50, 50, 10, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0V05, 1000, -15, 15, 5, 2, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0V005, 1000, -5, 5, 1, 3, Units.Milli + Units.Volt));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0V005, 1000, -1.5, 1.5, 0.5, 3, Units.Milli + Units.Volt));
                RangeIndex = 3;
                Measurement = Measurement.Rms;
            }
            /// <summary>
            /// Whenever this range is initialised the power range is rebuilt too, since P's
            /// decimals, unit and limits are derived from the selected voltage and current ranges.
            /// </summary>
            internal override void InitRange()
            {
                Input.InitPRange();
            }

            internal override void SetMeasuredValue()
            {
                base.SetMeasuredValue();
                SetSoftwareUnderRange();
            }
        }

        /// <summary>
        /// Mains voltage quantity with a single ±360 V range and RMS measurement. It shares the
        /// symbol "U" with the low-voltage quantity, and no registered configuration selects both.
        /// </summary>
        class U230V531831 : CASSYQuantity<Box531831>, IRmsMeasurement
        {
            public override bool MeasurementOriginOfInput { get { return true; } }
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public U230V531831(Box531831 input) : base(input, Resources.QuantityVoltage, "U", "115/230 V")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm250VM, 1, -360, 360, 100, 1, Units.Volt));
                Measurement = Measurement.Rms;
            }
            internal override void InitRange()
            {
                Input.InitPRange();
            }
        }

        /// <summary>
        /// Current quantity with twelve display ranges from ±15 A down to ±50 µA, defaulting to
        /// index 2 (±2 A on the 2 A hardware range). Its SetMeasuredValue also drives the power and
        /// cos φ readings.
        /// </summary>
        class I531831 : CASSYQuantity<Box531831>, IAutoRange, IRmsMeasurement
        {
            public override int AB { get { return 1; } }
            public override bool MeasurementOriginOfInput { get { return true; } }
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public I531831(Box531831 input) : base(input, Resources.QuantityCurrent, "I")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm10A, 1, -15, 15, 5, 2, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm10A, 1, -5, 5, 1, 2, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm2A, 1, -2, 2, 0.5, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm2A, 1, -0.5, 0.5, 0.1, 3, Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A2, 1000, -200, 200, 50, 1, Units.Milli + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A2, 1000, -50, 50, 10, 1, Units.Milli + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A02, 1000, -20, 20, 5, 2, Units.Milli + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A02, 1000, -5, 5, 1, 2, Units.Milli + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A002, 1000, -2, 2, 0.5, 3, Units.Milli + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A002, 1000, -0.5, 0.5, 0.1, 3, Units.Milli + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A0002, 1000000, -200, 200, 50, 1, Units.Micro + Units.Ampere));
                Ranges.Add(new CASSYRange(CASSYRanges.Jwm0A0002, 1000000, -50, 50, 10, 1, Units.Micro + Units.Ampere));
                RangeIndex = 2;
                Measurement = Measurement.Rms;
            }
            internal override void InitRange()
            {
                Input.InitPRange();
            }

            internal override void SetMeasuredValue()
            {
                base.SetMeasuredValue();
                SetSoftwareUnderRange();
                // The mains voltage is used whenever the low-voltage quantity is not selected. If
                // neither is selected, the Selected check below fails and no power reading is
                // taken.
                CASSYQuantity QSelectedU = Input.QuantityU.Selected ? Input.QuantityU : Input.QuantityU230V;
                CASSYQuantity QI = Input.QuantityI;
                P531831 QP = Input.QuantityP as P531831;
                CosPhi531831 QCosPhi = Input.QuantityCosPhi as CosPhi531831;
                if (QSelectedU.Selected && QI.Selected)
                {
                    try
                    {
                        // One device call returns the RMS of both channels, the active power and
                        // cos φ for the selected voltage and current hardware ranges.
                        RmsPower power = CASSY.GetRmsPowerInput(QSelectedU.AB, QSelectedU.Range.Range1, QI.Range.Range1);
                        // Raw RMS results are multiplied by each range's BoxScale and overwrite
                        // the current readings, but only for quantities measuring RMS.
                        if (QSelectedU.Measurement == Measurement.Rms) QSelectedU.MeasuredValue = QSelectedU.Range.BoxScale * power.RmsA;
                        if (QI.Measurement == Measurement.Rms) QI.MeasuredValue = QI.Range.BoxScale * power.RmsB;
                        if (QP.Selected) QP.SetMeasuredValue(power.PowerAB);
                        if (QCosPhi.Selected) QCosPhi.SetMeasuredValue(power.CosPhi);
                    }
                    catch (CASSYException)
                    {
                        // On a device error only the derived power and cos φ readings become NaN.
                        // Voltage and current keep the values from the base update.
                        if (QP.Selected) QP.MeasuredValue = double.NaN;
                        if (QCosPhi.Selected) QCosPhi.MeasuredValue = double.NaN;
                    }
                }
            }
        }

        /// <summary>
        /// Active power derived from the selected voltage and current. Its single placeholder range
        /// uses CASSYRanges.Unchanged and is resized by InitRange.
        /// </summary>
        class P531831 : CASSYQuantity<Box531831>
        {
            float pFactor;
            public override bool IsFastOscilloscopeChannel { get { return true; } }
            public override bool IsAnalogTriggerChannel { get { return false; } }
            public override bool HasConstantFastOscilloscopeValues { get { return true; } }
            public P531831(Box531831 input) : base(input, Resources.QuantityActivePower, "P")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, -10, 10, 5, 1, Units.Watt));
            }
            internal override void InitRange()
            {
                CASSYQuantity QU = Input.QuantityU.Selected ? Input.QuantityU : Input.QuantityU230V;
                CASSYQuantity QI = Input.QuantityI;
                string unit = Units.Watt;
                // Decimals of the product start as the sum of both range decimals minus 3; each
                // milli prefix adds 3 and each micro prefix adds 6. Example: ±360 V (1 decimal)
                // with ±15 A (2 decimals) gives 0, so the branch below picks kW with 3 decimals.
                // ±500 mV (1) with ±200 mA (1) gives -1 + 3 + 3 = 5, which becomes mW with 2
                // decimals.
                int dec = QU.Range.Dec + QI.Range.Dec - 3;
                if (QU.Range.Unit.StartsWith(Units.Milli, StringComparison.Ordinal)) dec += 3;
                if (QI.Range.Unit.StartsWith(Units.Milli, StringComparison.Ordinal)) dec += 3;
                if (QU.Range.Unit.StartsWith(Units.Micro, StringComparison.Ordinal)) dec += 6;
                if (QI.Range.Unit.StartsWith(Units.Micro, StringComparison.Ordinal)) dec += 6;
                // The factor starts by dividing out both box scales, then the branches multiply in
                // the unit factor. So pFactor ends as unit factor / (voltage BoxScale × current
                // BoxScale), with unit factor 1/1000 for kW, 1000 for mW, 1000000 for µW and 1 for
                // W.
                double scale = 1 / QU.Range.BoxScale / QI.Range.BoxScale;
                if (dec <= 0)
                {
                    scale /= 1000;
                    dec += 3;
                    unit = Units.Kilo + Units.Watt;
                }
                else if (dec > 6)
                {
                    scale *= 1000000;
                    dec -= 6;
                    // µW readings keep at most three decimals, and mW readings taken from the
                    // mains voltage input at most one.
                    if (dec > 3) dec = 3;
                    unit = Units.Micro + Units.Watt;
                }
                else if (dec > 3)
                {
                    scale *= 1000;
                    dec -= 3;
                    if (dec > 1 && QU is U230V531831) dec = 1;
                    unit = Units.Milli + Units.Watt;
                }
                pFactor = (float)scale;
                // use the values of the reference curves to calculate the range as the produt of voltage and current
                // so that when having a sine of 1V and a sine of 1A the produt of both will be exactly at 255
                double p = pFactor * QU.Range.GetDisplayedMax(QU.Measurement, QU.Origin) * QI.Range.GetDisplayedMax(QI.Measurement, QI.Origin);
                // The grid step is ten times pFactor times both range scales. A power of ten from
                // 0.1 to 1000 is multiplied by 5 and a value 2.5·10ⁿ by 2, so a step of 10 becomes
                // 50 and 25 also becomes 50.
                double stepSequence = 10f * pFactor * QU.Range.Scale * QI.Range.Scale;
                if (stepSequence == 1000 || stepSequence == 100 || stepSequence == 10 || stepSequence == 1 || stepSequence == 0.1)
                    stepSequence *= 5;
                if (stepSequence == 250 || stepSequence == 25 || stepSequence == 2.5 || stepSequence == 0.25 || stepSequence == 0.025)
                    stepSequence *= 2;
                // The range is symmetric at ±p. When SetRange returns true, the current power
                // reading is cleared to NaN.
                if (Range.SetRange(-p, p, stepSequence, dec, unit)) MeasuredValue = double.NaN;
            }

            /// <summary>
            /// Called by the current quantity with the device's raw power. pFactor divides out the
            /// same box scales multiplied in here, so the result is the raw power times the unit
            /// factor; a raw 2500 becomes 2.5 when the unit is kW.
            /// </summary>
            internal void SetMeasuredValue(double AB)
            {
                CASSYQuantity QU = Input.QuantityU.Selected ? Input.QuantityU : Input.QuantityU230V;
                CASSYQuantity QI = Input.QuantityI;
                MeasuredValue = pFactor * AB * QU.Range.BoxScale * QI.Range.BoxScale;
            }

            /// <summary>
            /// Power values arrive only through the overload above, driven by the current quantity.
            /// </summary>
            internal override void SetMeasuredValue()
            {
            }

            /// <summary>
            /// Builds the power trace sample by sample as pFactor × voltage × current. Starting at
            /// the existing count appends only new samples, up to the shorter of the two source
            /// lists. Nothing is added if either source is unselected, and the state returned is
            /// always Stopped.
            /// </summary>
            internal override OscilloscopeStates SetOscilloscopeValues(IOscilloscope triggeringOscilloscope)
            {
                CASSYQuantity QU = Input.QuantityU.Selected ? Input.QuantityU : Input.QuantityU230V;
                CASSYQuantity QI = Input.QuantityI;
                if (QU.Selected && QI.Selected)
                {
                    int count = Math.Min(QU.Values.Count, QI.Values.Count);
                    for (int index = Values.Count; index < count; index++)
                        values.Add(pFactor * QU.Values[index] * QI.Values[index]);
                }
                return OscilloscopeStates.Stopped;
            }
        }

        /// <summary>
        /// Relay output whose formula defaults to the constant 1, so the relay is switched on
        /// unless the formula evaluates to 0.
        /// </summary>
        class R531831 : CASSYFormulaQuantity
        {
            public override bool Binary { get { return true; } }
            public override ValueDisplay ValueDisplay { get { return WELVAVEX.Api.IOs.ValueDisplay.Boolean; } }
            public R531831(CASSYIO output) : base(output, Resources.QuantityRelay, "R")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1, 0, 1, 0.5, 0, Units.None));
                Parser.Formula = "1";
                Parser.Value = 1;
            }
            /// <summary>
            /// Switches the relay on and ignores any CASSYException from the device.
            /// </summary>
            internal override void ExitRange()
            {
                try
                {
                    (CASSY as IRelay).Relay = true;
                }
                catch (CASSYException)
                {
                }
            }
            internal override void SetMeasuredValue()
            {
                // A NaN result leaves the relay as it was but is still stored as the value. Any
                // non-zero result switches the relay on.
                double v = Parser.Value;
                if (!double.IsNaN(v)) (CASSY as IRelay).Relay = (v != 0);
                MeasuredValue = v;
            }
        }

        /// <summary>
        /// cos φ quantity filled only through the one-argument SetMeasuredValue, which the current
        /// quantity calls with the device's power result.
        /// </summary>
        class CosPhi531831 : CASSYCosPhiQuantity
        {
            public override string Symbol { get { return "cos&j"; } }
            public CosPhi531831(CASSYIO input) : base(input, true)
            {
            }

            internal override void SetMeasuredValue()
            {
            }

            internal void SetMeasuredValue(double value)
            {
                MeasuredValue = value;
            }
        }

        /// <summary>
        /// All quantities are created before any configuration is registered. The 23 configurations
        /// are the 11 measuring combinations, each also repeated with the relay, plus the relay
        /// alone. No combination uses both voltage quantities, and P or cos φ appear only together
        /// with a voltage and the current.
        /// </summary>
        public Box531831(CASSY cassy) : base(cassy, 0, 0)
        {
            quantityU = new U531831(this);
            quantityU230V = new U230V531831(this);
            quantityI = new I531831(this);
            quantityCosPhi = new CosPhi531831(this);
            quantityP = new P531831(this);
            quantityR = new R531831(this);
            AddConfiguration(quantityU);
            AddConfiguration(quantityU230V);
            AddConfiguration(quantityI);
            AddConfiguration(quantityU, quantityI);
            AddConfiguration(quantityU230V, quantityI);
            AddConfiguration(quantityU, quantityI, quantityP);
            AddConfiguration(quantityU230V, quantityI, quantityP);
            AddConfiguration(quantityU, quantityI, quantityCosPhi);
            AddConfiguration(quantityU230V, quantityI, quantityCosPhi);
            AddConfiguration(quantityU, quantityI, quantityCosPhi, quantityP);
            AddConfiguration(quantityU230V, quantityI, quantityCosPhi, quantityP);
            AddConfiguration(quantityR);
            AddConfiguration(quantityU, quantityR);
            AddConfiguration(quantityU230V, quantityR);
            AddConfiguration(quantityI, quantityR);
            AddConfiguration(quantityU, quantityI, quantityR);
            AddConfiguration(quantityU230V, quantityI, quantityR);
            AddConfiguration(quantityU, quantityI, quantityP, quantityR);
            AddConfiguration(quantityU230V, quantityI, quantityP, quantityR);
            AddConfiguration(quantityU, quantityI, quantityCosPhi, quantityR);
            AddConfiguration(quantityU230V, quantityI, quantityCosPhi, quantityR);
            AddConfiguration(quantityU, quantityI, quantityCosPhi, quantityP, quantityR);
            AddConfiguration(quantityU230V, quantityI, quantityCosPhi, quantityP, quantityR);
        }

        /// <summary>
        /// Maps legacy indexes. Input 0 gives voltage for quantity 0 and mains voltage otherwise;
        /// input 1 gives current for 0, cos φ for 1 and power otherwise; input 4 gives the relay.
        /// channelIndex and rangeIndex are ignored, and other inputs give null.
        /// </summary>
        protected override CASSYQuantity GetCASSYQuantityFromOldIndexes(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex)
        {
            switch (inputIndex)
            {
                case 0: return quantityIndex == 0 ? (CASSYQuantity)QuantityU : QuantityU230V;
                case 1: return quantityIndex == 0 ? (CASSYQuantity)QuantityI : (quantityIndex == 1 ? (CASSYQuantity)QuantityCosPhi : QuantityP);
                case 4: return QuantityR;
            }
            return null;
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            // With the mains voltage selected, only the two mains sockets light. Otherwise the red
            // input socket lights for voltage or current, the blue input for voltage, the red
            // output for current, and the blue output only when both voltage and current are
            // selected.
            bool selU230V = QuantityU230V.Selected;
            bool selU = QuantityU.Selected;
            bool selI = QuantityI.Selected;
            g.DrawSymbol(g.JwmInput, SymbolStyle.Left, this); // JWM 531 831
            g.DrawSocket(g.JwmInput, Sockets.Red4mm, !selU230V && (selU || selI));
            g.DrawSocket(g.JwmInput + g.Y19mm, Sockets.Blue4mm, !selU230V && selU);
            g.DrawSocket(g.JwmOutput, Sockets.Red4mm, !selU230V && selI);
            g.DrawSocket(g.JwmOutput + g.Y19mm, Sockets.Blue4mm, !selU230V && selU && selI);
            g.DrawSocket(g.JwmSocketU, Sockets.Red4mm, selU230V);
            g.DrawSocket(g.JwmSocketU + g.X19mm, Sockets.Red4mm, selU230V);
            return g.FullRect;
        }

        internal override bool Select(BoxGraphics g, Point pos, bool set)
        {
            bool noneSelected = !QuantityU.Selected && !QuantityU230V.Selected;
            // A click left of the midpoint between the output sockets and the mains sockets picks
            // the low-voltage input; anything else picks the mains input.
            bool selectU = pos.X < (g.JwmOutput.X + g.JwmSocketU.X) / 2;
            Select(selectU ? QuantityU : QuantityU230V, set);
            // If no voltage was selected before, the click selects the whole measuring set of I, P
            // and cos φ, then selects the chosen voltage again.
            if (noneSelected)
            {
                Select(QuantityI, set);
                Select(QuantityP, set);
                Select(QuantityCosPhi, set);
                Select(selectU ? QuantityU : QuantityU230V, true);
            }
            return true;
        }

        protected override void OnQuantitySelected(CASSYQuantity quantity)
        {
            // Selecting cos φ switches the box to RMS measurement before the base handling runs.
            if (quantity == QuantityCosPhi) Measurement = Measurement.Rms;
            base.OnQuantitySelected(quantity);
        }

        protected override void OnMeasurementChanged()
        {
            base.OnMeasurementChanged();
            // Leaving RMS deselects cos φ, matching the rule in OnQuantitySelected.
            if (Measurement != Measurement.Rms) Unselect(QuantityCosPhi);
            // The device display shows RMS in RMS and AC modes. The as-cast yields null when the
            // device lacks IDisplayRms, and the resulting NullReferenceException is swallowed
            // along with device errors.
            try
            {
                (CASSY as IDisplayRms).DisplayRms(Measurement == Measurement.Rms || Measurement == Measurement.AC);
            }
            catch (NullReferenceException)
            {
            }
            catch (CASSYException)
            {
            }
            // Top ranges are adjusted before the power range is rebuilt, because P's limits are
            // taken from them.
            AdjustURanges(QuantityU);
            AdjustURanges(QuantityU230V);
            AdjustIRanges(QuantityI);
            InitPRange();
        }

        /// <summary>
        /// Only the first range changes: ±360 V in RMS or AC mode and ±250 V otherwise, so
        /// switching to DC shrinks the top voltage range to ±250 V. Bounds are written only when
        /// they differ, and a null quantity is skipped.
        /// </summary>
        private void AdjustURanges(CASSYQuantity q)
        {
            if (Measurement == Measurement.Rms || Measurement == Measurement.AC)
            {
                if (q != null && q.Ranges[0].Min != -360)
                {
                    q.Ranges[0].Min = -360;
                    q.Ranges[0].Max = 360;
                }
            }
            if (Measurement != Measurement.Rms && Measurement != Measurement.AC && q != null && q.Ranges[0].Min != -250)
            {
                q.Ranges[0].Min = -250;
                q.Ranges[0].Max = 250;
            }
        }

        /// <summary>
        /// Same pattern for current: the first range is ±15 A in RMS or AC mode and ±10 A
        /// otherwise.
        /// </summary>
        private void AdjustIRanges(CASSYQuantity q)
        {
            if (Measurement == Measurement.Rms || Measurement == Measurement.AC)
            {
                if (q != null && q.Ranges[0].Min != -15)
                {
                    q.Ranges[0].Min = -15;
                    q.Ranges[0].Max = 15;
                }
            }
            if (Measurement != Measurement.Rms && Measurement != Measurement.AC && q != null && q.Ranges[0].Min != -10)
            {
                q.Ranges[0].Min = -10;
                q.Ranges[0].Max = 10;
            }
        }

        /// <summary>
        /// The null check covers any call made before the constructor assigns quantityP, which is
        /// created after voltage and current.
        /// </summary>
        void InitPRange()
        {
            if (QuantityP != null)
                QuantityP.InitRange();
        }
    }
}
