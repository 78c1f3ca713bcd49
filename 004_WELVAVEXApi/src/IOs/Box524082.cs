/*
 * Exposes one sensor box as eight quantities on one CASSY input: three position quantities (two
 * angles and a path), three amplitude quantities kept in a second list, a period time and a
 * frequency. Each quantity's InitRange stops the input's timer, issues input reads to select a
 * range, and then re-arms the timer in the mode that its SetMeasuredValue polls. Amplitude
 * quantities never update themselves; the period quantity reads the recorder timer and, once two
 * records arrive, pulls a value into whichever amplitude quantities are selected. The constructor
 * registers which quantities can be measured alone and which only as amplitude–period pairs.
 */
using WELVAVEX.Components;
using System;
using System.Drawing;

namespace WELVAVEX.Api.IOs
{
    public class Box524082 : CASSYIO, ISensorQuantities
    {
        /// <summary>
        /// Holds the two angle quantities and the path quantity; the constructor fills it and
        /// SensorQuantities exposes it read-only.
        /// </summary>
        private readonly SensorQuantities sensorQuantities = new SensorQuantities();
        /// <summary>
        /// Holds the three amplitude quantities, exposed through SensorQuantities2.
        /// </summary>
        private readonly SensorQuantities sensorQuantities2 = new SensorQuantities();

        #region Quantities

        private CASSYQuantity quantityAlpha;

        public CASSYQuantity QuantityAlpha
        {
            get { return quantityAlpha; }
        }

        private CASSYQuantity quantityAlphaRad;

        public CASSYQuantity QuantityAlphaRad
        {
            get { return quantityAlphaRad; }
        }

        private CASSYQuantity quantityS;

        public CASSYQuantity QuantityS
        {
            get { return quantityS; }
        }

        private CASSYQuantity quantityA;

        public CASSYQuantity QuantityA
        {
            get { return quantityA; }
        }

        private CASSYQuantity quantityArad;

        public CASSYQuantity QuantityArad
        {
            get { return quantityArad; }
        }

        private CASSYQuantity quantityAcm;

        public CASSYQuantity QuantityAcm
        {
            get { return quantityAcm; }
        }

        private CASSYQuantity quantityT;

        public CASSYQuantity QuantityT
        {
            get { return quantityT; }
        }

        private CASSYQuantity quantityF;

        public CASSYQuantity QuantityF
        {
            get { return quantityF; }
        }

        #endregion

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities
        {
            // Wraps the live list in a new read-only view on each call, so callers cannot add or
            // remove quantities.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities); }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity> SensorQuantities2
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<CASSYQuantity>(sensorQuantities2); }
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<CASSYTypes> CompatibleCASSYs
        {
            // Compatible units are the pocket collection plus the UmiP type.
            get { return GetCASSYTypesCollection(SensorsPocketCollection, CASSYTypes.UmiP); }
        }

        internal override double DefaultOscilloscopeInterval
        {
            get { return 0.05; }
        }

        internal override Measurement DefaultMeasurement
        {
            get { return Measurement.Normal; }
        }

        /// <summary>
        /// Amplitude quantities are registered only together with T, with default axes of amplitude
        /// against period, because they get values only when T completes a period; the angles, the
        /// path, T and f can each be chosen alone.
        /// </summary>
        public Box524082(CASSY cassy, int ab)
            : base(cassy, ab, 524082)
        {
            CASSYQuantity quantity;
            sensorQuantities.Add(quantity = quantityAlpha = new a524082(this));
            sensorQuantities.Add(quantity = quantityAlphaRad = new arad524082(this));
            sensorQuantities.Add(quantity = quantityS = new acm524082(this));
            sensorQuantities2.Add(quantity = quantityA = new A524082(this));
            sensorQuantities2.Add(quantity = quantityArad = new Arad524082(this));
            sensorQuantities2.Add(quantity = quantityAcm = new Acm524082(this));
            quantityT = new T524082(this);
            quantityF = new f524082(this);

            AddConfiguration(quantityAlpha);
            AddConfiguration(quantityAlphaRad);
            AddConfiguration(quantityS);
            AddConfiguration(new[] { quantityA, quantityT }, new DefaultAxes(quantityA, quantityT));
            AddConfiguration(new[] { quantityArad, quantityT }, new DefaultAxes(quantityArad, quantityT));
            AddConfiguration(new[] { quantityAcm, quantityT }, new DefaultAxes(quantityAcm, quantityT));
            AddConfiguration(quantityT);
            AddConfiguration(quantityF);
        }

        internal override Rectangle DrawGraphic(BoxGraphics g)
        {
            return g.DrawStandardBox(this, Boxes.DefaultSensorS);
        }

        /// <summary>
        /// Carries settings over from a replaced Box524031 by mapping its QuantityS onto this box's
        /// path quantity; any other box type leaves everything unchanged.
        /// </summary>
        internal override void ConvertFrom(CASSYIO invalidInput, ConversionList list)
        {
            if (invalidInput is Box524031)
            {
                var input = (Box524031)invalidInput;
                list.Convert(input.QuantityS, QuantityS);
                // Starting from range 0 means the RangeMax search can only move toward smaller
                // ranges that still cover the old maximum; a maximum of zero or less is ignored by
                // SetRangeMax and leaves range 0 selected.
                QuantityS.RangeIndex = 0;
                QuantityS.Origin = Origin.Left;
                ((IRangeMax)QuantityS).RangeMax = input.QuantityS.Max;
            }
        }

        // MARK: - Nested Classes

        private abstract class Alpha524082 : CASSYQuantity, IRangeMax, IRange, IOrigin, ICalibration, ITare, IMirror
        {
            /// <summary>
            /// Every angle and path range shares this one code; the entries differ only in scale
            /// and limits, and InitRange builds the hardware code from RangeIndex instead.
            /// </summary>
            protected const CASSYRanges SD = CASSYRanges.SD0;

            /// <summary>
            /// Reading returns the current upper limit; writing goes through SetRangeMax, which can
            /// also change RangeIndex.
            /// </summary>
            public double RangeMax
            {
                get { return Range.Max; }
                set { SetRangeMax(value); }
            }

            public WELVAVEX.Api.IOs.Tare Tare
            {
                // All three position quantities report the same ToZero tare kind.
                get { return WELVAVEX.Api.IOs.Tare.ToZero; }
            }

            /// <summary>
            /// Holds the shared single-measurement mutex while it stops the timer, reads the input
            /// with two fixed codes and the current range, re-arms through InitRange and clears
            /// Offset. NullReference and CASSY exceptions are swallowed, and the finally block
            /// releases the mutex either way.
            /// </summary>
            public void DoTare()
            {
                try
                {
                    CASSYIOs.SingleMeasurementMutex.WaitOne();
                    TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
                    CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD0);
                    CASSY.GetInput(AB, CASSYRanges.Box1V | CASSYRanges.SD1);
                    CASSY.GetInput(AB, Range.Range1);
                    InitRange();
                    Offset = 0;
                }
                catch (NullReferenceException) { }
                catch (CASSYException) { }
                finally
                {
                    CASSYIOs.SingleMeasurementMutex.ReleaseMutex();
                }
            }

            public Mirror Mirror
            {
                get { return WELVAVEX.Api.IOs.Mirror.MirrorS; }
            }

            /// <summary>
            /// Negates Factor and Offset together; calling it twice restores both.
            /// </summary>
            public void DoMirror()
            {
                Factor *= -1;
                Offset *= -1;
            }

            public override bool PreferSlowOscilloscope
            {
                // Slow oscilloscope is preferred only on serial and USB connections.
                get { return CASSY.Connection == Connection.Serial || CASSY.Connection == Connection.Usb; }
            }

            public override bool IsFastOscilloscopeChannel
            {
                get { return true; }
            }

            public Alpha524082(Box524082 input, string name, string symbol, string comment)
                : base(input, name, symbol, comment) { }

            /// <summary>
            /// Picks the smallest range whose BoxScale still covers value; this relies on Ranges
            /// being ordered from largest to smallest scale. It first steps toward index 0 while
            /// value exceeds the current scale, then steps up while the next entry still covers it.
            /// With scales 360, 180, 90 and 45 and index 2, a value of 100 moves to index 1 and
            /// stays there, while 40 moves up to index 3. The limits become -value to value; zero
            /// or negative values are ignored.
            /// </summary>
            private void SetRangeMax(double value)
            {
                if (value > 0)
                {
                    var index = RangeIndex;

                    while (index > 0)
                    {
                        if (value > Ranges[index].BoxScale)
                        {
                            index--;
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (index + 1 < Ranges.Count)
                    {
                        if (value <= Ranges[index + 1].BoxScale)
                        {
                            index++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    RangeIndex = index;
                    Range.Min = -value;
                    Range.Max = value;
                }
            }

            /// <summary>
            /// Only a selected quantity touches the hardware. The timer is stopped, the range code
            /// is read twice and the second reading is kept as dacOffset, then the input is set
            /// back to Range1 and the timer restarts in RotMot mode on falling edges;
            /// SetMeasuredValue reads that timer.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    try
                    {
                        TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
                        CASSY.GetInput(AB, Range.Range1);
                        // The low part of the code is 4 + RangeIndex, so each angle range sends a
                        // different code even though all the Range entries share one.
                        CASSY.GetInput(AB, (CASSYRanges)(1032 | (4 + RangeIndex)));
                        dacOffset = CASSY.GetInput(AB, (CASSYRanges)(1032 | (4 + RangeIndex)));
                        CASSY.GetInput(AB, Range.Range1);
                        TimerCASSY.ResetTimer(AB, TimerModes.RotMot, true, 0, 0, TimerEdges.Falling, TimerEdges.Falling);
                    }
                    catch (NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange()
            {
                ResetTimerCASSY();
            }

            internal override void SetMeasuredValue()
            {
                // In fast oscilloscope mode the base class implementation handles the value and
                // the timer path is skipped.
                if (OscilloscopeMode == WELVAVEX.Api.IOs.MeasurementMode.FastOscilloscope)
                {
                    base.SetMeasuredValue();
                    return;
                }
                InitRangeForNewSensorBox();
                // Re-arms the timer if it is no longer running, before its position is read.
                if (TimerCASSY.TimerStatus != TimerStates.Run) InitRange();
                // The position is taken as a share of 360 and scaled by the first entry's BoxScale
                // whatever range is selected, so the conversion does not depend on RangeIndex:
                // with a first scale of 360, position 90 gives 90, and with 2π it gives π/2.
                MeasuredValue = TimerCASSY.GetTimerBmw(AB).Position / 360d * Ranges[0].BoxScale;
            }
        }

        private class a524082 : Alpha524082
        {
            public a524082(Box524082 input)
                : base(input, Properties.Resources.QuantityAngle, "&a", WELVAVEX.Api.Units.Degree)
            {
                // Entries are added from largest to smallest scale, the order SetRangeMax depends
                // on.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 360, -360, 360, 90, 1, WELVAVEX.Api.Units.Degree));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 180, -180, 180, 45, 1, WELVAVEX.Api.Units.Degree));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 90, -90, 90, 45, 1, WELVAVEX.Api.Units.Degree));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 45, -45, 45, 10, 1, WELVAVEX.Api.Units.Degree));
                // Starts on the third entry.
                RangeIndex = 2;
            }
        }

        private class arad524082 : Alpha524082
        {
            public arad524082(Box524082 input)
                : base(input, Properties.Resources.QuantityAngle, "&a", WELVAVEX.Api.Units.Radian)
            {
                // The radian scales 2π, π, π/2 and π/4 follow the degree entries step for step.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 2 * Math.PI, -2 * 3, 2 * 3, 1, 2, WELVAVEX.Api.Units.Radian));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, Math.PI, -3, 3, 1, 2, WELVAVEX.Api.Units.Radian));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, Math.PI / 2, -1.5, 1.5, 1, 2, WELVAVEX.Api.Units.Radian));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, Math.PI / 4, -0.75, 0.75, 1, 2, WELVAVEX.Api.Units.Radian));
                RangeIndex = 2;
            }
        }

        private class acm524082 : Alpha524082
        {
            public acm524082(Box524082 input)
                : base(input, Properties.Resources.QuantityPath, "s", Units.Centi + Units.Meter)
            {
                // Unlike the two angle quantities, the path quantity sets no RangeIndex here, so
                // it keeps the base class's initial index.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 5 * Math.PI, -5 * 3, 5 * 3, 5, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 5 * Math.PI / 2, -8, 8, 5, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 5 * Math.PI / 4, -4, 4, 1, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | SD, 5 * Math.PI / 8, -2, 2, 1, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
            }
        }

        /// <summary>
        /// Amplitude quantities read the input against a dacOffset stored by InitRange, and their
        /// values are pushed in by T524082 instead of being polled.
        /// </summary>
        private abstract class Amplitude524082 : CASSYQuantity, IRangeMax, IRange, ICalibration
        {
            public double RangeMax
            {
                get { return Range.Max; }
                set { SetRangeMax(value); }
            }

            public Amplitude524082(CASSYIO input, string name, string symbol, string comment) : base(input, name, symbol, comment) { }

            /// <summary>
            /// Uses the same range search as the angle quantities, but the limits become 0 to
            /// value, matching the zero minimum of every amplitude entry.
            /// </summary>
            private void SetRangeMax(double value)
            {
                if (value > 0)
                {
                    var index = RangeIndex;

                    while (index > 0)
                    {
                        if (value > Ranges[index].BoxScale)
                        {
                            index--;
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (index + 1 < Ranges.Count)
                    {
                        if (value <= Ranges[index + 1].BoxScale)
                        {
                            index++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    RangeIndex = index;
                    Range.Min = 0;
                    Range.Max = value;
                }
            }

            /// <summary>
            /// Stops the timer, steps the input through Range1, the bare Box1V code and Range1
            /// again, and keeps the next Range1 reading as dacOffset before starting the recorder
            /// timer on rising edges that T524082 reads.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    try
                    {
                        TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
                        CASSY.GetInput(AB, Range.Range1);
                        CASSY.GetInput(AB, CASSYRanges.Box1V);
                        CASSY.GetInput(AB, Range.Range1);
                        dacOffset = CASSY.GetInput(AB, Range.Range1);
                        TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, 2, TimerEdges.Rising, TimerEdges.Off);
                    }
                    catch (NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange()
            {
                ResetTimerCASSY();
            }

            /// <summary>
            /// Empty, so polling an amplitude alone leaves MeasuredValue unchanged; values arrive
            /// only through SetMeasuredAmplitude.
            /// </summary>
            internal override void SetMeasuredValue()
            {
            }

            internal void SetMeasuredAmplitude()
            {
                // Subtracts the reading stored at InitRange before conversion, so an input equal
                // to dacOffset converts as 0.
                MeasuredValue = GetSensorBoxValue(CASSY.GetInput(AB, Range.Range1) - dacOffset, 0);
            }
        }

        private class A524082 : Amplitude524082
        {
            public A524082(CASSYIO input)
                : base(input, Properties.Resources.QuantityAmplitude, "A", WELVAVEX.Api.Units.Degree)
            {
                // Unlike the angle entries, each amplitude entry carries its own range code, so
                // RangeIndex changes what InitRange and SetMeasuredAmplitude read.
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 180, 0, 180, 45, 1, WELVAVEX.Api.Units.Degree));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, 90, 0, 90, 45, 1, WELVAVEX.Api.Units.Degree));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, 45, 0, 45, 10, 1, WELVAVEX.Api.Units.Degree));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 22.5, 0, 22.5, 10, 1, WELVAVEX.Api.Units.Degree));
                RangeIndex = 2;
            }
        }

        private class Arad524082 : Amplitude524082
        {
            public Arad524082(CASSYIO input)
                : base(input, Properties.Resources.QuantityAmplitude, "A", WELVAVEX.Api.Units.Radian)
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, Math.PI, 0, 3, 1, 2, WELVAVEX.Api.Units.Radian));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, Math.PI / 2, 0, 1.5, 1, 2, WELVAVEX.Api.Units.Radian));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, Math.PI / 4, 0, 0.75, 1, 2, WELVAVEX.Api.Units.Radian));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, Math.PI / 8, 0, 0.375, 1, 2, WELVAVEX.Api.Units.Radian));
                RangeIndex = 2;
            }
        }

        private class Acm524082 : Amplitude524082
        {
            public Acm524082(CASSYIO input)
                : base(input, Properties.Resources.QuantityAmplitude, "A", Units.Centi + Units.Meter)
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD2, 5 * Math.PI / 2, 0, 8, 5, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD20, 5 * Math.PI / 4, 0, 4, 1, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD21, 5 * Math.PI / 8, 0, 2, 1, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 5 * Math.PI / 16, 0, 1, 0.5, 2, WELVAVEX.Api.Units.Centi + WELVAVEX.Api.Units.Meter));
            }
        }

        /// <summary>
        /// Derives from the generic base, so Input is typed as Box524082 and gives direct access to
        /// the sibling amplitude quantities.
        /// </summary>
        private class T524082 : CASSYQuantity<Box524082>, IRangeMax, IRange, ITimerPending
        {
            private bool timerPending;

            public double RangeMax
            {
                get { return Range.Max; }
                set
                {
                    // Changes only the upper limit, and only for positive values; with a single
                    // range there is nothing to search.
                    if (value > 0)
                    {
                        Range.Max = value;
                    }
                }
            }

            public bool TimerPending
            {
                get { return timerPending; }
                set { timerPending = value; }
            }

            public T524082(Box524082 input)
                : base(input, Properties.Resources.QuantityPeriodTime, "T")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD210, 1, 0, 5, 1, 3, WELVAVEX.Api.Units.Second));
            }

            /// <summary>
            /// Switches the input to the range of the first selected amplitude quantity, checked in
            /// the order A, Arad, Acm, so the amplitude read later uses its own range; with none
            /// selected T's own range is used. The timer is then started in recorder mode on rising
            /// edges.
            /// </summary>
            internal override void InitRange()
            {
                if (Selected)
                {
                    try
                    {
                        TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
                        if (Input.QuantityA.Selected)
                        {
                            CASSY.GetInput(AB, Input.QuantityA.Range.Range1);
                        }
                        else if (Input.QuantityArad.Selected)
                        {
                            CASSY.GetInput(AB, Input.QuantityArad.Range.Range1);
                        }
                        else if (Input.QuantityAcm.Selected)
                        {
                            CASSY.GetInput(AB, Input.QuantityAcm.Range.Range1);
                        }
                        else
                        {
                            CASSY.GetInput(AB, Range.Range1);
                        }
                        TimerCASSY.ResetTimer(AB, TimerModes.Recorder, true, 0, 2, TimerEdges.Rising, TimerEdges.Off);
                    }
                    catch (NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange()
            {
                ResetTimerCASSY();
            }

            internal override void SetMeasuredValue()
            {
                InitRangeForNewSensorBox();
                var timerRecords = TimerCASSY.GetTimerArray(AB, 0, 0, 2);
                // Any other record count means the period is still incomplete; the timer is then
                // re-armed only if it has stopped.
                if (timerRecords.Length == 2)
                {
                    // The period is the time between the two records; for example, records at 1.20
                    // s and 2.45 s give 1.25 s.
                    MeasuredValue = timerRecords[1].Time - timerRecords[0].Time;
                    // These casts succeed because the constructor creates these three quantities
                    // as Amplitude524082 subclasses.
                    var quantityA = Input.QuantityA as Amplitude524082;
                    var quantityArad = Input.QuantityArad as Amplitude524082;
                    var quantityAcm = Input.QuantityAcm as Amplitude524082;
                    // Each selected amplitude is sampled at the moment the period completes, so an
                    // amplitude value and its period come from the same cycle.
                    if (quantityA.Selected) quantityA.SetMeasuredAmplitude();
                    if (quantityArad.Selected) quantityArad.SetMeasuredAmplitude();
                    if (quantityAcm.Selected) quantityAcm.SetMeasuredAmplitude();
                    // Marks the period as delivered; InitRange then re-arms the timer for the next
                    // one.
                    timerPending = false;
                    InitRange();
                }
                else if (TimerCASSY.TimerStatus != TimerStates.Run)
                {
                    InitRange();
                }
            }
        }

        /// <summary>
        /// Frequency comes from a counter run instead of from the times between edges.
        /// </summary>
        private class f524082 : CASSYQuantity, IRangeMax, IRange, ITimerPending
        {
            private bool timerPending;

            public double RangeMax
            {
                get { return Range.Max; }
                set
                {
                    if (value > 0)
                    {
                        Range.Max = value;
                    }
                }
            }

            public bool TimerPending
            {
                get { return timerPending; }
                set { timerPending = value; }
            }

            public f524082(Box524082 input) : base(input, Properties.Resources.QuantityFrequency, "f")
            {
                Ranges.Add(new CASSYRange(CASSYRanges.Box1V | CASSYRanges.SD1, 1, 0, 5, 1, 3, WELVAVEX.Api.Units.PerSecond));
            }

            internal override void InitRange()
            {
                if (Selected)
                {
                    try
                    {
                        TimerCASSY.ResetTimer(AB, TimerModes.Off, false, 0, 0, TimerEdges.Off, TimerEdges.Off);
                        CASSY.GetInput(AB, Range.Range1);
                        // Starts the counter; SetMeasuredValue reads a result only after the timer
                        // status leaves Run.
                        TimerCASSY.ResetTimer(AB, TimerModes.Counter, true, 2, 0, TimerEdges.Off, TimerEdges.Off);
                    }
                    catch (NullReferenceException) { }
                    catch (CASSYException) { }
                }
            }

            internal override void ExitRange()
            {
                ResetTimerCASSY();
            }

            internal override void SetMeasuredValue()
            {
                InitRangeForNewSensorBox();
                var timerCounter = TimerCASSY.GetTimerCounter(AB);
                if (TimerCASSY.TimerStatus != TimerStates.Run)
                {
                    // While the counter is still running nothing is set and the previous value
                    // stays. Once it stops, the count is divided by 500 and then by 2 (1500 counts
                    // give 1.5), and InitRange restarts the counter.
                    MeasuredValue = timerCounter.Counts / 500d / 2d;
                    timerPending = false;
                    InitRange();
                }
            }
        }
    }
}
