/*
 * Drives a power output device: it caches output limits, writes output values, and runs a function
 * generator with built-in or user-defined waveforms over numbered CASSYBuffer commands. When new
 * hardware is found, InitializeNewHardware switches on the watchdog, stops the oscilloscope,
 * resends the cached channel-0 limits and resets the generator to the Invalid waveform. Generator
 * state lives in two places: FunctionGeneratorInitStatus collects flags from SetDac,
 * InitFunctionGenerator and SendWaveformArray, while functionGeneratorStatus is only refreshed
 * when FunctionGeneratorCounter is read. GetSensorBox is used here to poll the external power
 * supply, and it raises OnConfigChanged only when that state changes.
 */
using System;
using System.ComponentModel;

using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    public class PowerCASSY : OscTimerCASSY, IOscilloscope, IFunctionGenerator, IDemoCounter, ISerialNumber, IFirmware
    {
        /// <summary>
        /// Cached limits in raw converter units, one entry per output channel (index 0 and 1),
        /// compared in SetLimits so that unchanged limits are not sent again.
        /// </summary>
        private int[] minLimits;
        private int[] maxLimits;

        /// <summary>
        /// Returns the live array rather than a copy, so writing an element changes the cache;
        /// InitializeNewHardware relies on this.
        /// </summary>
        internal int[] MinLimits
        {
            get { return minLimits; }
        }

        internal int[] MaxLimits
        {
            get { return maxLimits; }
        }

        // CASSY properties
        /// <summary>
        /// Returns a string describing this device
        /// </summary>
        [Browsable(false)]
        public override string Text
        {
            get { return Properties.Resources.DevicePowerCASSY; }
        }

        /// <summary>
        /// Returns the type of CASSY device
        /// </summary>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType
        {
            get { return CASSYTypes.Power; }
        }

        /// <summary>
        /// Is it possible to cascade two or more devices of this type
        /// </summary>
        [Browsable(false)]
        public override bool IsCascadeable
        {
            get { return true; }
        }

        /// <summary>
        /// Minimal time interval between two measurements
        /// </summary>
        [Browsable(false)]
        public override double MinIntervalTime
        {
            get { return 10E-6; }
        }

        /// <summary>
        /// Maximal number of measurements stored in memory
        /// </summary>
        [Browsable(false)]
        public override int MaxOscilloscopeCount
        {
            get { return 16001; }
        }

        /// <summary>
        /// Bit flags: Init is ORed in by SetDac on channel 0 and by InitFunctionGenerator,
        /// UserWaveform by SendWaveformArray, and an Invalid waveform resets it to None.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FunctionGeneratorInitStates FunctionGeneratorInitStatus
        {
            get { return functionGeneratorInitStatus; }
            set { functionGeneratorInitStatus = value; }
        }

        /// <summary>
        /// Is the function generator running.
        /// </summary>
        [Browsable(false)]
        public FunctionGeneratorStates FunctionGeneratorStatus
        {
            // Reflects the last GetFunctionGeneratorCounter reply, or Stopped from the
            // constructor, so read FunctionGeneratorCounter first for a current value.
            get { return functionGeneratorStatus; }
        }

        /// <summary>
        /// Number of periods output by function generator
        /// </summary>
        [Browsable(false)]
        public int FunctionGeneratorCounter
        {
            get { return GetFunctionGeneratorCounter(); }
        }

        /// <summary>
        /// Set only by GetSensorBox and starts out false until the first poll.
        /// </summary>
        private bool powerGood;
        private FunctionGeneratorInitStates functionGeneratorInitStatus;
        private FunctionGeneratorStates functionGeneratorStatus;

        /// <summary>
        /// Tests if external power device is connected
        /// </summary>
        [Browsable(false)]
        public override bool PowerGood
        {
            get { return powerGood; }
        }

        public PowerCASSY()
            : this(null, null)
        {
        }

        public PowerCASSY(CASSY leftCASSY)
            : this(null, leftCASSY)
        {
        }

        public PowerCASSY(IContainer container)
            : this(container, null)
        {
        }

        /// <summary>
        /// Both channels start at the full span -2048..2047, which is the range of a signed 12-bit
        /// value.
        /// </summary>
        protected PowerCASSY(IContainer container, CASSY leftCASSY)
            : base(container, Pids.CASSY, leftCASSY, 1)
        {
            functionGeneratorStatus = FunctionGeneratorStates.Stopped;

            minLimits = new int[2];
            maxLimits = new int[2];
            minLimits[0] = -2048;
            minLimits[1] = -2048;
            maxLimits[0] = 2047;
            maxLimits[1] = 2047;
        }

        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();
            SetWatchdog(Watchdog.On);
            StopOscilloscope(false);

            // The cached limits are sent to the new device; the cached minimum is altered first so
            // SetLimits does not skip the send when nothing changed.
            int min = MinLimits[0];
            int max = MaxLimits[0];
            MinLimits[0] = ~min;
            SetLimits(0, min, max);
            // Passing Invalid also resets FunctionGeneratorInitStatus to None, so a fresh device
            // starts with no generator flags.
            InitFunctionGenerator(Waveforms.Invalid, 0, 0, 0, 0);
        }

        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            g.DrawBackground();

            g.DrawBackgroundRectangle(g.PowerOutput);
            g.DrawBackgroundRectangle(g.RelaySource);

            // Only channel 0 is drawn, matching the single IO added by InsertAllCASSYIO.
            CASSYIO io = cassyios[this, 0];
            if (io != null)
                io.DrawGraphic(g, g.PowerOutput);

            g.DrawPowerSocketLed(PowerGood);

            g.DrawBaseLine("524 011");

            if (!Valid)
            {
                g.DrawInvalid(g.FullRect);
            }
        }

        public override int GetSensorBox(int ab)
        {
            bool powerGood = true;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 16, 2))
            {
                if (buffer.Send())
                {
                    // If the send fails, powerGood keeps its default of true, so a missing reply
                    // counts as power present.
                    powerGood = buffer.GetByte(1) != 255;
                }
            }

            /*
             * PowerCASSY sends 255 when power is disconnected or not detected.
             */

            if (this.powerGood != powerGood)
            {
                // The event fires only on a change, so repeated polls with the same state stay
                // silent.
                this.powerGood = powerGood;
                OnConfigChanged();
            }
            // Always returns 0; the call exists for the power-state side effect above.
            return 0;
        }

        /// <summary>
        /// The output value is read back through the ADC path with the same range argument.
        /// </summary>
        protected virtual int GetDac(int xy, CASSYRanges range)
        {
            return GetAdc(xy, range);
        }

        public void SetDac(int xy, CASSYRanges range, int value)
        {
            // Command 48 for even xy and 64 for odd xy (48 + 16). The exception's second argument
            // is 2 or 3 in the same way.
            using (CASSYBuffer buffer = new CASSYBuffer(this, 48 + 16 * (xy & 1), 1))
            {
                buffer.AddByte((int)range);
                buffer.AddInt16(value);
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.InvalidOutput, (xy & 1) + 2);

                // Only a direct write to channel 0 marks the generator as initialised.
                if (xy == 0)
                    FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.Init;
            }
        }

        public double GetOutput(int xy, CASSYRanges range)
        {
            // Raw value and volts/amperes are converted both ways by the CASSY helpers ADToVA and
            // VAToDA, using the range given.
            return CASSY.ADToVA(GetDac(xy, range), range);
        }

        public void SetOutput(int xy, CASSYRanges range, double value)
        {
            SetDac(xy, range, CASSY.VAToDA(value, range));
        }

        public double GetMinLimit(int xy, CASSYRanges range)
        {
            // xy indexes the two-element cache unmasked, so only 0 and 1 are valid here, unlike
            // the masked command numbers.
            return CASSY.ADToVA(MinLimits[xy], range);
        }

        public double GetMaxLimit(int xy, CASSYRanges range)
        {
            return CASSY.ADToVA(MaxLimits[xy], range);
        }

        public void SetLimits(int xy, CASSYRanges range, double min, double max)
        {
            SetLimits(xy, CASSY.VAToDA(min, range), CASSY.VAToDA(max, range));
        }

        protected void SetLimits(int xy, int min, int max)
        {
            if ((min != MinLimits[xy]) || (max != MaxLimits[xy]))
            {
                // The cache is written before the send, so it holds the new values even when the
                // exception is thrown.
                MinLimits[xy] = min;
                MaxLimits[xy] = max;
                // Command 49 for even xy and 65 for odd xy, followed by min and max as two Int16
                // values.
                using (CASSYBuffer buffer = new CASSYBuffer(this, 49 + 16 * (xy & 1), 1))
                {
                    buffer.AddInt16(min);
                    buffer.AddInt16(max);
                    if (!buffer.Send())
                        throw new CASSYException(Properties.Resources.InvalidOutput, (xy & 1) + 2);
                }
            }
        }

        public void InitFunctionGenerator(Waveforms waveform, double frequency, int amplitude, int offset, int ratio)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 50, 1))
            {
                // Below 0.01 any real waveform is sent as DC, because 1000 * 0.009 would round to
                // 9 or less and fall under the smallest step of 10.
                if (frequency < 0.01 && waveform != Waveforms.Invalid) waveform = Waveforms.DC;
                buffer.AddByte((int)waveform);
                // Sent as an integer number of thousandths, for example 50 becomes 50000 and
                // 0.0125 becomes 13.
                buffer.AddInt32((int)Math.Round(1000 * frequency));
                buffer.AddInt16(amplitude);
                buffer.AddInt16(offset);
                buffer.AddByte(ratio);

                if (!buffer.Send(1000))
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);

                if (waveform == Waveforms.Invalid)
                    FunctionGeneratorInitStatus = FunctionGeneratorInitStates.None;
                else
                    FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.Init;
            }
        }

        /// <summary>
        /// Send a new waveform to the function generator.
        /// </summary>
        /// <param name="waveArray">The waveform to send to the function generator.</param>
        public int SendWaveformArray(short[] waveArray)
        {
            // The generator is stopped before its waveform is replaced.
            StopFunctionGenerator(false);
            using (CASSYBuffer buffer = new CASSYBuffer(this, 51, 3))
            {
                // value holds the previous sample, starting at 0, so every sample is encoded as a
                // difference from the one before it.
                int value = 0;
                int cntRepeat = 0;

                foreach (short dv in waveArray)
                {
                    int val = dv - value;
                    value = dv;

                    // True when the difference lies outside -64..63: 0..63 masks to 0 and -64..-1
                    // masks to ~63.
                    if (((val & ~63) != 0) && ((val & ~63) != ~63))
                    {
                        if (cntRepeat != 0)
                            buffer.AddByte(cntRepeat);
                        cntRepeat = 0;
                        // Large jumps flush any pending byte and send the absolute sample, masked
                        // to 13 bits, as Int16.
                        buffer.AddInt16(value & 0x1FFF);
                    }
                    else if ((CASSYClassType == CASSYTypes.Profi) || (((val & ~3) != 0) && ((val & ~3) != ~3)))
                    {
                        if (cntRepeat != 0)
                            buffer.AddByte(cntRepeat);
                        cntRepeat = 0;
                        // A difference in -64..63 but outside -4..3 (or any such difference when
                        // the type reports Profi) becomes one byte: high bit set, 7-bit two's
                        // complement difference.
                        buffer.AddByte((val & 0x7F) | 0x80);
                    }
                    else if (cntRepeat != 0)
                    {
                        // Two small differences share one byte: the pending one in bits 3-5, the
                        // current one in bits 0-2, and 0x40 as marker. For samples 100,101,99 the
                        // differences are 100 (sent as Int16), then 1 (pending 0x81), then -2,
                        // giving (1<<3)|6|0x40 = 0x4E.
                        buffer.AddByte(((cntRepeat & 7) << 3) | (val & 7) | 0x40);
                        cntRepeat = 0;
                    }
                    else
                    {
                        // A small difference with nothing pending is held back as a one-difference
                        // byte, in case the next one can share it.
                        cntRepeat = (val & 0x7F) | 0x80;
                    }
                }

                if (cntRepeat != 0)
                    buffer.AddByte(cntRepeat);

                // Byte 32 ends the stream; the packed byte always has 0x40 set and a
                // one-difference byte always has 0x80 set, so neither can be 32.
                buffer.AddByte(32);

                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);

                FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.UserWaveform;

                // The 16-bit value at reply offset 1 is returned as the period time of the
                // uploaded waveform.
                int periodTime = buffer.GetInt16(1);

                return periodTime;
            }
        }

        public void StartFunctionGenerator(bool all)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 52, 1))
            {
                // The all flag is passed straight to Send; Stop uses the same pattern with command
                // 53.
                if (!buffer.Send(all))
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
            }
        }

        public void StopFunctionGenerator(bool all)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 53, 1))
            {
                if (!buffer.Send(all))
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);
            }
        }

        private int GetFunctionGeneratorCounter()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 54, 4))
            {
                if (!buffer.Send())
                    throw new CASSYException(Properties.Resources.FunctionGeneratorError);

                // Reply byte 1 holds the generator state and bytes 2-3 hold the period count, so
                // every counter read also updates FunctionGeneratorStatus.
                functionGeneratorStatus = (FunctionGeneratorStates)buffer.GetByte(1);
                return buffer.GetInt16(2);
            }
        }
    }
}
