/*
 * Turns timer box 524034 into measurable quantities: the event count N, the rate R, the path s,
 * then either the angle β or the velocity v, and for each input E and F the level L, the edge
 * count N and the period T. The constructor builds these quantities and registers which of them
 * may be shown alone or together; the labm flag decides whether v or β is built. The path and
 * angle quantities reset the CASSY timer on connector AB as a counter, while the E/F quantities
 * reset it as an edge recorder. Each reset goes through InitializeSD before the timer is touched.
 * ConvertQuantitiesToLabm and the LabX conversion pair swap the angle and the velocity in and out
 * after construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Timer box 524034 with the two timer inputs E (socket S1) and F (socket S2). On E it counts
    /// events N and the rate R, and the path s and angle β at 1 cm per count (labm: velocity
    /// instead of the angle). Per input it gives the level L, the recorded edges N and the period T
    /// between the last two edges.
    /// </summary>
    public class Box524034 : CASSYIO
    {
        private CASSYQuantity quantityN;
        private CASSYQuantity quantityR;
        private CASSYQuantity quantityS;
        private CASSYQuantity quantityV;
        /// <summary>
        /// The constructor creates only one of quantityV and quantityBeta; during a LabX conversion
        /// both are set until EndConvertToLabX clears quantityV.
        /// </summary>
        private CASSYQuantity quantityBeta;
        private CASSYQuantity quantityLE;
        private CASSYQuantity quantityLF;
        private CASSYQuantity quantityNE;
        private CASSYQuantity quantityNF;
        private CASSYQuantity quantityTE;
        private CASSYQuantity quantityTF;

        public CASSYQuantity QuantityN { get { return quantityN; } }
        public CASSYQuantity QuantityR { get { return quantityR; } }
        public CASSYQuantity QuantityS { get { return quantityS; } }
        public CASSYQuantity QuantityV { get { return quantityV; } }
        public CASSYQuantity QuantityBeta { get { return quantityBeta; } }
        public CASSYQuantity QuantityLE { get { return quantityLE; } }
        public CASSYQuantity QuantityLF { get { return quantityLF; } }
        public CASSYQuantity QuantityNE { get { return quantityNE; } }
        public CASSYQuantity QuantityNF { get { return quantityNF; } }
        public CASSYQuantity QuantityTE { get { return quantityTE; } }
        public CASSYQuantity QuantityTF { get { return quantityTF; } }

        public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs { get { return CASSYIO.SensorsPocketCollection; } }

        /// <summary>
        /// Socket E is in use while one of its quantities is selected.
        /// </summary>
        protected virtual bool UsesSocketE
        {
            get
            {
                // V and Beta are checked for null because either may be absent; every other
                // quantity tested here is always created by the constructor.
                return QuantityN.Selected || QuantityR.Selected || QuantityS.Selected || (QuantityV != null && QuantityV.Selected) ||
                    (QuantityBeta != null && QuantityBeta.Selected) || QuantityLE.Selected || QuantityNE.Selected || QuantityTE.Selected;
            }
        }

        protected virtual bool UsesSocketF
        {
            // Only the index-1 quantities belong to input F, so the shared N, R, s, β and v count
            // toward socket E alone.
            get { return QuantityLF.Selected || QuantityNF.Selected || QuantityTF.Selected; }
        }

        /// <summary>
        /// The public constructor always builds the angle variant under box code 524034.
        /// </summary>
        public Box524034(CASSY cassy, int ab)
            : this(cassy, ab, 524034, false)
        {
        }

        /// <summary>
        /// Derived boxes pass their own box code and may ask for the velocity variant.
        /// </summary>
        protected Box524034(CASSY cassy, int ab, int box, bool labm)
            : base(cassy, ab, box)
        {
            quantityN = new CASSYEventsQuantity<Box524034>(this, "");
            quantityR = new CASSYRateQuantity<Box524034>(this, "");
            // For the path, radius 1.0, a maximum of 1.0 and a scale of 0.5 are passed; the angle
            // below uses radius 0.1, a maximum of 6.0 and a scale of 1.0.
            quantityS = new sBeta524034(this, "s", 1.0, 1.0, 0.5, Units.Meter);
            // In labm mode the velocity takes the place of the angle, as on box 524032.
            if (labm)
                quantityV = new v524034(quantityS);
            else
                quantityBeta = new sBeta524034(this, "&b", 0.1, 6.0, 1.0, Units.Radian);
            quantityLE = new L524034(this, 0);
            quantityLF = new L524034(this, 1);
            quantityNE = new N524034(this, 0);
            quantityNF = new N524034(this, 1);
            quantityTE = new T524034(this, 0);
            quantityTF = new T524034(this, 1);

            // Only N and R get index-mode default axes; the other configurations use the defaults
            // of AddConfiguration.
            AddConfiguration(new CASSYQuantity[] { quantityN }, new DefaultAxes(DefaultAxisMode.Index, quantityN));
            AddConfiguration(new CASSYQuantity[] { quantityR }, new DefaultAxes(DefaultAxisMode.Index, quantityR));
            AddConfiguration(quantityS);
            // The velocity is derived from s, so it is configured together with the path rather
            // than on its own.
            if (labm)
                AddConfiguration(quantityS, quantityV);
            else
                AddConfiguration(quantityBeta);
            // The timer records both inputs at once, so E and F can be shown together.
            AddConfiguration(quantityLE);
            AddConfiguration(quantityLF);
            AddConfiguration(quantityLE, quantityLF);
            AddConfiguration(quantityNE);
            AddConfiguration(quantityNF);
            AddConfiguration(quantityNE, quantityNF);
            AddConfiguration(quantityTE);
            AddConfiguration(quantityTF);
            AddConfiguration(quantityTE, quantityTF);
        }

        /// <summary>
        /// Switches the signal lines of the box; the motion sensor (bmwMode) leaves SD0 out.
        /// </summary>
        public virtual void InitializeSD(bool bmwMode)
        {
            try
            {
                // With bmwMode false SD0, SD1 and SD2 are switched; with true only SD1 and SD2. A
                // CASSYException is swallowed so callers carry on with the timer reset.
                CASSY.GetInput(AB, CASSYRanges.SD1 | CASSYRanges.SD2 | (bmwMode ? 0 : CASSYRanges.SD0));
            }
            catch (CASSYException)
            {
            }
        }

        /// <summary>
        /// Refused while the angle is selected, as on box 524032.
        /// </summary>
        public override bool ConvertQuantitiesToLabm()
        {
            // Returns false when the box is already converted (quantityBeta null) or the angle is
            // selected; otherwise the angle is replaced by a velocity derived from the path.
            if (quantityBeta == null || quantityBeta.Selected)
                return false;
            RemoveQuantity(quantityBeta);
            quantityBeta = null;
            quantityV = new v524034(quantityS);
            AddConfiguration(quantityS, quantityV);
            return true;
        }

        protected override void BeginConvertToLabX()
        {
            // The velocity field is not cleared here but in EndConvertToLabX, after the base class
            // has finished its step.
            RemoveQuantity(quantityV);
            quantityBeta = new sBeta524034(this, "&b", 0.1, 6.0, 1.0, Units.Radian);
            AddConfiguration(quantityBeta);
        }

        protected override void EndConvertToLabX()
        {
            base.EndConvertToLabX();
            quantityV = null;
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            // Socket S1 is drawn as in use from UsesSocketE and S2 from UsesSocketF.
            g.DrawSensorS(SensorBoxValid);
            g.DrawSymbol(g.SocketS, SymbolStyle.Left, this);
            g.DrawSocket(g.SocketS1, Sockets.Din, UsesSocketE);
            g.DrawSocket(g.SocketS2, Sockets.Din, UsesSocketF);
            return g.SmallBox;
        }

        /// <summary>
        /// A GM box 524033 gives its events and rate; another 524034 gives all its quantities.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            // From a 524033 only the event count and rate are carried over; all quantities are
            // carried over only from a box that casts to Box524034.
            Box524033 box = invalidInput as Box524033;
            if (box != null)
            {
                list.Convert(box.QuantityN, QuantityN);
                list.Convert(box.QuantityR, QuantityR);
            }
            ConvertAllQuantitiesFrom(invalidInput as Box524034, list);
        }

        /// <summary>
        /// Path (radius 1) or angle (radius 0.1) counted by the timer, 1 cm per count.
        /// </summary>
        private class sBeta524034 : CASSYQuantity<Box524034>, IRangeMax, IRadius, ITare
        {
            public double RangeMax
            {
                get { return Range.Max; }
                // Zero or negative maxima are ignored, so the range keeps its previous maximum.
                set { if (value > 0.0) Range.Max = value; }
            }

            public double Radius { get; set; }

            public Tare Tare { get { return Tare.ToZero; } }
            /// <summary>
            /// Taring re-runs InitRange, which restarts the counter from 0 while the quantity is
            /// selected.
            /// </summary>
            public void DoTare() { InitRange(); }

            public sBeta524034(Box524034 input, string symbol, double radius, double max, double scale, string unit)
                : base(input, Resources.QuantityPath, symbol, "$&Ds$=1 " + Units.Centi + Units.Meter)
            {
                Radius = radius;
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, max, scale, 2, unit));
            }

            internal override void InitRange()
            {
                // Only a selected quantity touches the hardware; both exceptions are swallowed, so
                // a failed reset leaves the timer as it was.
                if (Selected)
                {
                    Input.InitializeSD(false);
                    try { TimerCASSY.ResetTimer(AB, TimerModes.Counter, true, 0); }
                    catch (NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange() { ResetTimerCASSY(); }

            internal override void SetMeasuredValue()
            {
                // Counts / 100 gives metres at 1 cm per count, and dividing by the radius gives
                // path or angle: 250 counts give s = 2.5 m with radius 1, or β = 25 rad with
                // radius 0.1.
                MeasuredValue = TimerCASSY.GetTimerCounter(AB).Counts / 100.0 / Radius;
                // A stopped counter is restarted so that counting goes on.
                if (TimerCASSY.TimerStatus != TimerStates.Run)
                    InitRange();
            }
        }

        private class v524034 : CASSYDerivationQuantity, IRangeMax, IOrigin
        {
            public double RangeMax
            {
                get { return Range.Max; }
                set { if (value > 0.0) Range.Max = value; }
            }

            public v524034(CASSYQuantity sourceQuantity)
                : base(sourceQuantity, Resources.QuantityVelocity, "v")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 1.0, 0.5, 2, Units.MeterPerSecond));
                // The velocity is created hidden.
                Visible = false;
            }
        }

        /// <summary>
        /// Quantity of input E (ef 0) or F (ef 1). The timer records the rising edges of both inputs.
        /// </summary>
        private abstract class EF524034 : CASSYQuantity<Box524034>, ITare
        {
            /// <summary>
            /// 0 selects input E and 1 selects input F; the constructor also uses it to pick the
            /// "E" or "F" suffix.
            /// </summary>
            protected readonly int EF;

            public Tare Tare { get { return Tare.ToZero; } }
            public void DoTare() { InitRange(); }

            protected EF524034(Box524034 input, string name, string symbol, int ef)
                : base(input, name, symbol, ef == 0 ? "E" : "F")
            {
                EF = ef;
            }

            internal override void InitRange()
            {
                if (Selected)
                {
                    Input.InitializeSD(false);
                    // Both inputs are recorded on rising edges, so the level, count and period
                    // quantities of E and F share one recorder run.
                    try { TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, 2500, TimerEdges.Rising, TimerEdges.Rising); }
                    catch (NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange() { ResetTimerCASSY(); }

            /// <summary>
            /// Once the timer has stopped (record memory full), it is armed again.
            /// </summary>
            protected void Rearm()
            {
                // N and T call this after each read; L does not, so reading only the level never
                // re-arms the recorder.
                if (TimerCASSY.TimerStatus != TimerStates.Run) InitRange();
            }
        }

        private class L524034 : EF524034
        {
            public override bool Binary { get { return true; } }

            public L524034(Box524034 input, int ef)
                : base(input, Resources.QuantityLevel, "L", ef)
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 1.0, 0.5, 0, Units.None));
            }

            internal override void SetMeasuredValue()
            {
                // Level 1 when the input is high, 0 otherwise, matching the Binary flag.
                MeasuredValue = TimerCASSY.GetTimerInput(AB, EF) ? 1 : 0;
            }
        }

        private class N524034 : EF524034
        {
            public N524034(Box524034 input, int ef)
                : base(input, Resources.QuantityEvents, "N", ef)
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 1000.0, 5.0, 0, Units.None));
            }

            internal override void SetMeasuredValue()
            {
                // The count is the number of edges recorded so far for this input, which restarts
                // after a re-arm.
                MeasuredValue = TimerCASSY.GetTimerRecorder(AB).GetCounts(EF);
                Rearm();
            }
        }

        private class T524034 : EF524034
        {
            public T524034(Box524034 input, int ef)
                : base(input, Resources.QuantityPeriodTime, "T", ef)
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Unchanged, 1.0, 0.0, 1.0, 0.5, 4, Units.Second));
            }

            internal override void SetMeasuredValue()
            {
                // The period is the time between the last two recorded edges of this input.
                int counts = TimerCASSY.GetTimerRecorder(AB).GetCounts(EF);
                // At least two edges are needed; with fewer, MeasuredValue is left untouched. With
                // 5 edges, records 3 and 4 are read and T = t4 − t3.
                if (counts > 1)
                {
                    TimerRecord[] records = TimerCASSY.GetTimerArray(AB, EF, counts - 2, 2);
                    // If the timer returns fewer than two records, the previous value stays.
                    if (records.Length == 2) MeasuredValue = records[1].Time - records[0].Time;
                }
                Rearm();
            }
        }
    }
}
