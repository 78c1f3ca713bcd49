// The device side of the CASSY stand-in (see Program.cs): the command table, keyed by command byte and, where
// a payload or reply differs, by device type; the input signals and sensor boxes; and what each command
// computes from them at the moment it is asked. The commands and their sizes are those the Api sends
// (CASSY.cs, OscTimerCASSY.cs, SensorCASSY*.cs, PowerAnalyser.cs, MachineTestCASSY.cs, XRay.cs, PowerCASSY.cs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace CassyDevice
{
    /// <summary>
    /// One input signal (volts, amperes or the box's own unit) at t seconds since the stand-in was made:
    /// offset + slope·t + square·t² + amplitude·e^(−t/decay)·sin(2π·frequency·t + phase). Written "2.5",
    /// "sine:amplitude:frequency[:offset[:phase°[:decay]]]" or "ramp:offset:slope[:square]".
    /// </summary>
    public sealed class Signal
    {
        /// <summary>
        /// Timer inputs read a signal as high above 1.4 V.
        /// </summary>
        public const double Threshold = 1.4;

        public double Offset { get; }
        public double Amplitude { get; }
        public double Frequency { get; }
        public double Phase { get; }
        public double Slope { get; private set; }
        public double Square { get; private set; }
        public double Decay { get; private set; }

        public Signal(double offset, double amplitude = 0, double frequency = 0, double phase = 0)
        {
            // a negative amplitude is the same wave half a period on
            Offset = offset;
            Amplitude = Math.Abs(amplitude);
            Frequency = frequency;
            Phase = phase + (amplitude < 0 ? Math.PI : 0);
        }

        public static Signal Parse(string text)
        {
            string[] p = text.Split(':');
            double D(int i) => i < p.Length ? double.Parse(p[i], CultureInfo.InvariantCulture) : 0;
            if (p[0] == "sine")
                return new Signal(D(3), D(1), D(2), D(4) * Math.PI / 180) { Decay = D(5) };
            if (p[0] == "ramp")
                return new Signal(D(1)) { Slope = D(2), Square = D(3) };
            if (p.Length == 1)
                return new Signal(D(0));
            throw new FormatException("signal: " + text);
        }

        public double At(double t) => Offset + Slope * t + Square * t * t + Amplitude * (Decay > 0 ? Math.Exp(-t / Decay) : 1) * Math.Sin(2 * Math.PI * Frequency * t + Phase);

        public bool High(double t) => At(t) > Threshold;

        /// <summary>
        /// Crossings of the threshold in [from, to) in time order, rising or falling.
        /// </summary>
        public IEnumerable<(double Time, bool Rising)> Edges(double from, double to)
        {
            if (Amplitude == 0 || Frequency <= 0 || Math.Abs((Threshold - Offset) / Amplitude) >= 1)
                yield break;
            double a = Math.Asin((Threshold - Offset) / Amplitude), w = 2 * Math.PI * Frequency;
            for (long k = (long)Math.Floor((w * from + Phase - Math.PI) / (2 * Math.PI)) - 1; ; k++)
            {
                double rise = (a + 2 * Math.PI * k - Phase) / w, fall = (Math.PI - a + 2 * Math.PI * k - Phase) / w;
                if (rise >= to)
                    yield break;
                if (rise >= from)
                    yield return (rise, true);
                if (fall >= from && fall < to)
                    yield return (fall, false);
            }
        }
    }

    public partial class CassyStandIn
    {
        private const int PowerCassy = 0x02, MicroVoltage = 0x10, MicroCurrent = 0x11, Mobile2 = 0x1C, PowerAnalyser = 0x28, MachineTest = 0x2B;
        private const int WindowSamples = 400;

        private delegate void Handler(byte[] payload, Reply reply);

        /// <summary>
        /// Reply data after the sequence byte: the status byte (1, or the range bits of the measuring commands)
        /// and big-endian data; floats go little-endian as CASSYBuffer.AddFloat/GetFloat have them.
        /// </summary>
        private sealed class Reply
        {
            public readonly List<byte> Data = new List<byte>();
            public int Status = 1;

            public Reply N(long value, int bytes)
            {
                for (int i = bytes - 1; i >= 0; i--)
                    Data.Add((byte)(value >> (8 * i)));
                return this;
            }

            public Reply B(long value) => N(value, 1);
            public Reply I16(double v) => N(Clamp(v, short.MinValue, short.MaxValue), 2);
            public Reply U16(double v) => N(Clamp(v, 0, ushort.MaxValue), 2);
            public Reply I32(double v) => N(Clamp(v, int.MinValue, int.MaxValue), 4);
            public Reply U32(double v) => N(Clamp(v, 0, uint.MaxValue), 4);
            public Reply I64(double v) => N((long)Math.Round(v), 8);
            public Reply F(double v) => N(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(BitConverter.SingleToInt32Bits((float)v)), 4);

            private static long Clamp(double v, double min, double max) => (long)Math.Round(Math.Max(min, Math.Min(max, v)));
        }

        /// <summary>
        /// A measuring channel chosen by input and range byte: the signal it reads, volts per count, the count of
        /// 0 V, the largest count, whether it is a sensor box range, and a fixed count (an output read back) to which
        /// the running generator adds its wave.
        /// </summary>
        private sealed class Chan
        {
            public string Key;
            public int Input;
            public double Scale = 1;
            public int Zero;
            public int Max = 2047;
            public bool Current;
            public bool Box;
            public int? Fixed;
            public bool Generator;
        }

        /// <summary>
        /// Timer set by ResetTimer: mode, gate time (s), edges to record, edge choice of E and F, start and stop.
        /// </summary>
        private sealed class TimerState
        {
            public int Mode, Count, E, F;
            public double Gate;
            public double? Start, Stop;
            public readonly int[] Read = new int[2];
        }

        // inverse of CASSY.ADToVA: range byte -> full scale of ±2000 counts
        private static readonly Dictionary<int, double> voltRanges = new Dictionary<int, double>
        { [0x89] = 610, [0x88] = 100, [0xA8] = 30, [0xC8] = 10, [0x80] = 10, [0xE8] = 3, [0xA0] = 3, [0xC0] = 1, [0xE0] = 0.3, [0x8F] = 0.1 };
        private static readonly Dictionary<int, double> currentRanges = new Dictionary<int, double>
        { [0x90] = 3, [0xB0] = 1, [0xD0] = 0.3, [0xF0] = 0.1, [0x97] = 0.03 };
        // sensor box ranges (0x04xx; the low three bits are options)
        private static readonly Dictionary<int, double> boxRanges = new Dictionary<int, double>
        { [0x20] = 3, [0x10] = 2.5 / 1.024, [0x08] = 1, [0x78] = 1, [0xF8] = 1, [0x28] = 0.3, [0x48] = 0.1, [0x70] = 0.1, [0x68] = 0.03, [0x40] = 0.01, [0x60] = 0.003 };
        // 3.3 V box ranges over 4095 counts; the first three start at -2048
        private static readonly int[] miniDinRanges = { 0x30, 0x38, 0x50, 0x98, 0xB8, 0xD8, 0x18, 0x58 };

        private readonly object sync = new object();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Dictionary<string, Signal> inputs = new Dictionary<string, Signal>(StringComparer.OrdinalIgnoreCase);
        private readonly int[] boxes = new int[2];
        private readonly bool[] replugged = new bool[2];
        private readonly int[] lastRange = { -1, -1, -1, -1 };
        private readonly (int A, int B)[] lastPair = { (-1, -1), (-1, -1) };
        private readonly int?[] dac = new int?[4];
        private readonly (int Min, int Max)[] limits = { (-32768, 32767), (-32768, 32767), (-32768, 32767), (-32768, 32767) };
        private readonly Dictionary<int, int> memory = new Dictionary<int, int>();
        private readonly Dictionary<int, int> settings = new Dictionary<int, int> { [2] = 1, [3] = 100, [6] = 0, [7] = 7, [8] = 2, [0x14] = 0 };
        private readonly Dictionary<int, int> mts = new Dictionary<int, int> { [5] = 1 };  // machine test unit set to kilowatt
        private readonly TimerState[] timers = { new TimerState(), new TimerState() };
        private readonly bool[] highRange = new bool[2];
        private double meanTime = 0.1;
        private TimeSpan clockOffset;
        private int clockDate, hstg, demo;
        private double oscDt = 1e-4, oscScanned;
        private int oscPre, oscCount, oscTrigger, oscLevel, oscMask = 15;
        private double? oscStart, oscStop, oscTrig;
        private readonly int[] oscRead = new int[4];
        private int fgWave = 7, fgAmplitude;
        private double fgFrequency, fgStart;
        private bool fgRunning;
        private int xMode, xVoltage, xCurrent, xGate, xDelta, xBeta1, xBeta2;
        private double xScan, xMoved;
        private double[] xFrom = new double[2], xTo = new double[2];

        public int SerialNumber { get; set; }
        public int FirmwareVersion { get; set; } = 100;
        public int RomVersion { get; set; } = 100;
        public int LedScheme { get => settings[2]; set => settings[2] = value; }
        public int BoardStatus { get => settings[0x14]; set => settings[0x14] = value; }
        /// <summary>
        /// Code of the machine the unit reports, as MtsDutID reads it ("7" and the number, NA or SA after it); null none.
        /// </summary>
        public string Dut { get; set; }

        /// <summary>
        /// Sets the signal of an input key (A..D, AI..DI current, AF..DF timer input F, A2, A3, N, K, NTC; see Signal.Parse).
        /// </summary>
        public void SetInput(string key, string signal)
        {
            lock (sync)
                inputs[key] = Signal.Parse(signal);
        }

        /// <summary>
        /// Sets the sensor box input "A" or "B" reports from now on (e.g. 524044 or 5240351; 0 or -1 none). A change
        /// to a box that tells its number by I²C is reported as none once first, as unplugging would: the Api reads
        /// that number only after the code changed.
        /// </summary>
        public void SetBox(string input, int box)
        {
            lock (sync)
            {
                int ab = char.ToUpperInvariant(input[0]) - 'A', before = BoxCode(ab);
                boxes[ab] = box;
                replugged[ab] = before != 0xFF && BoxCode(ab) == 0x3C;
            }
        }

        private bool Pa => Type == PowerAnalyser || Type == MachineTest;
        private double Now => clock.Elapsed.TotalSeconds;
        private static string Letter(int input) => ((char)('A' + input)).ToString();
        private static int S16(byte[] p, int i) => (short)(p[i] << 8 | p[i + 1]);
        private static int S32(byte[] p, int i) => p[i] << 24 | p[i + 1] << 16 | p[i + 2] << 8 | p[i + 3];
        private Signal Sig(string key) => inputs.TryGetValue(key, out Signal s) ? s : new Signal(0);

        private void Add(int command, int payloadLength, Handler answer) => commands[command] = (payloadLength, answer);

        private void AddCommands()
        {
            // identity, user data, settings
            Add(0x00, 0, (p, o) => { });
            Add(0x01, 0, (p, o) => o.B(Type).B(HardwareVersion));
            Add(0x02, 0, (p, o) => o.I16(FirmwareVersion));
            Add(0x04, 2, (p, o) => { int word = (S16(p, 0) & 0xFFFF) >> 2; for (int i = 0; i < 64; i++) memory.Remove((word + i) << 2); });
            Add(0x05, 6, (p, o) => WriteUserData(S16(p, 0) & 0xFFFF, S32(p, 2)));
            Add(0x06, 2, (p, o) => ReadUserData(S16(p, 0) & 0xFFFF, o));
            Add(0x07, 2, (p, o) => Setting(p[0], p[1], o));
            Add(0x08, 0, (p, o) => o.B(hstg));
            Add(0x09, 1, (p, o) => hstg = p[0]);
            Add(0x0A, 0, (p, o) => { DateTime d = DateTime.Now + clockOffset; o.B(d.Hour).B(d.Minute).B(d.Second).B(d.Day).B(d.Month).I16(d.Year); });
            Add(0x0B, 7, (p, o) => SetClock(() => new DateTime(S16(p, 5), p[4], p[3], p[0], p[1], p[2])));
            Add(0x0E, 1, (p, o) => o.B(p[0] == 1 ? ++demo : demo));
            Add(0x0F, 2, (p, o) => { if (p[0] == 67) demo = p[1]; });
            Add(0x2F, 2, (p, o) => meanTime = Math.Max(1, p[0] << 8 | p[1]) / 1000.0);
            // only acknowledged: watchdog, relay, source, DAC mode, signal filter, box serial data, display
            foreach (var (command, length) in new[] { (0x0D, 1), (0x2B, 1), (0x2C, 1), (0x37, 3), (0x38, 2), (0x2D, 3), (0x2E, 3), (0x42, 19), (0x43, 19) })
                Add(command, length, (p, o) => { });

            // measuring inputs A..D: single value, min/max/mean, oscilloscope array
            for (int i = 0; i < 4; i++)
            {
                int input = i, c = (i & 1) + 0x50 * (i >> 1);
                Add(0x12 + c, 1, (p, o) => Adc(input, p[0], o));
                Add(0x16 + c, 1, (p, o) => MinMaxMean(input, p[0], o));
                Add(0x1E + c, 6, (p, o) => OscSamples(input, -1, S16(p, 0), S16(p, 2), S16(p, 4), o));
            }
            Add(0x18, 2, (p, o) => RmsPower(0, p[0], p[1], o));
            Add(0x68, 2, (p, o) => RmsPower(2, p[0], p[1], o));
            Add(0x39, 2, (p, o) => { double f = Sig(Channel(0, p[0]).Key).Frequency; o.I32(f * 1000).I32(Phase(Channel(0, p[1]).Key, Channel(0, p[0]).Key) * 1000); });

            // per side A, B: sensor box, box sub-commands, timers, outputs
            for (int i = 0; i < 2; i++)
            {
                int ab = i;
                Add(0x10 + ab, 0, (p, o) => o.B(Type == PowerCassy ? (boxes[0] < 0 ? 0xFF : 0) : ReportBox(ab)));
                Add(0x7E + ab, 4, (p, o) => o.B(ReportBox(ab)));
                Add(0x14 + ab, 1, (p, o) => SubCommand(ab, p[0], o));
                Add(0x20 + ab, 0, (p, o) => o.B((Sig(Letter(ab)).High(Now) ? 1 : 0) | (Sig(Letter(ab) + "F").High(Now) ? 2 : 0)));
                Add(0x22 + ab, 5, (p, o) => ResetTimer(ab, p, false));
                Add(0x78 + ab, 7, (p, o) => ResetTimer(ab, p, true));
                Add(0x27 + ab, 0, (p, o) => ReadTimer(ab, o));
                Add(0x29 + ab, 5, (p, o) => TimerArray(ab, p[0] & 1, S16(p, 1), S16(p, 3), 0.25e-6, o));
                Add(0x7A + ab, 3, (p, o) => timers[ab].Read[p[0] & 1] += TimerArray(ab, p[0] & 1, timers[ab].Read[p[0] & 1], S16(p, 1), 1 / 72e6, o));
                Add(0x3C + ab, 7, (p, o) => Mca(ab, S16(p, 0), S16(p, 2), S16(p, 4), o));
                Add(0x3E + ab, 5, (p, o) => o.B(TimerStatus(ab)).U16(0).B(0).U16(0).U16(0));
                Add(0x72 + ab, 9, (p, o) => OscRead2(ab, p[0], S32(p, 1), S32(p, 5), o));
                Add(0x76 + ab, 5, (p, o) => { oscRead[ab + (Channel(ab, p[0]).Box ? 2 : 0)] += (int)Math.Round(S32(p, 1) * 1e-6 / oscDt); o.B(OscState()); });
                Add(0x30 + 0x10 * ab, 3, (p, o) => { int x = Pa ? p[0] >> 6 : ab; var l = limits[Pa ? 0 : x]; dac[x] = Math.Max(l.Min, Math.Min(l.Max, S16(p, 1))); });
                Add(0x31 + 0x10 * ab, 4, (p, o) => limits[ab] = (S16(p, 0), S16(p, 2)));
            }
            Add(0x25, 0, (p, o) => { foreach (var t in timers.Where(t => t.Mode != 0)) { t.Start = Now; t.Stop = null; } });
            Add(0x26, 0, (p, o) => { foreach (var t in timers.Where(t => t.Start != null && t.Stop == null)) t.Stop = Now; });

            // oscilloscope
            Add(0x1A, 7, (p, o) => ResetOscilloscope((p[0] << 8 | p[1]) * 1e-5, 0, p[2] << 8 | p[3], p[4], S16(p, 5), 15));
            Add(0x70, 18, (p, o) => ResetOscilloscope(S32(p, 0) * 1e-6, S32(p, 6), S32(p, 6) + S32(p, 10), p[15], S16(p, 16), p[14]));
            Add(0x1B, 0, (p, o) => { oscStart = oscScanned = Now; oscStop = null; oscTrig = TriggerInput() < 0 ? oscStart : null; });
            Add(0x1C, 0, (p, o) => { if (oscStart != null) oscStop = oscStop ?? Now; });
            Add(0x1D, 0, (p, o) => o.B(OscState()).I16(Acquired()));
            Add(0x71, 0, (p, o) => { o.B(OscState()); for (int ch = 0; ch < 4; ch++) o.I32((oscMask >> ch & 1) != 0 ? Acquired() : 0); });
            Add(0x74, 0, (p, o) => o.B(OscState()).N((long)(((oscTrig ?? 0) - (oscStart ?? 0)) / 0.25e-6), 4));
            Add(0x75, 0, (p, o) => o.B(OscState()).I64(((oscTrig ?? 0) - (oscStart ?? 0)) * 72e6).U16(0));

            // function generator
            Add(0x32, 10, (p, o) => { fgWave = p[0]; fgFrequency = S32(p, 1) / 1000.0; fgAmplitude = S16(p, 5); fgRunning = false; });
            Add(0x33, -1, (p, o) => o.I16(WaveformSamples(p)));
            Add(0x34, 0, (p, o) => { fgRunning = fgWave != 7; fgStart = Now; });
            Add(0x35, 0, (p, o) => fgRunning = false);
            Add(0x36, 0, (p, o) => o.B(fgWave == 7 ? 2 : fgRunning ? 0 : 1).I16(fgRunning ? (long)((Now - fgStart) * fgFrequency) & 0x7FFF : 0));

            // machine test: parameters and values
            Add(0x3A, 6, (p, o) => MtsParameter(S16(p, 0) & 0xFFFF, S32(p, 2), o));
            Add(0x3B, 0, (p, o) => { o.B(mts.TryGetValue(0, out int s) ? s : 0).B(0).B(0).N(DutId(), 8); foreach (double v in MtsReadings()) o.F(v); });

            // X-ray: settings and stored scan (94, 95), goniometer (90-92)
            Add(0x5E, 2, (p, o) => XRayMemory(S16(p, 0), o));
            Add(0x5F, 14, (p, o) =>
            {
                if (S16(p, 0) != 0)
                {
                    xMode = S16(p, 0) & 0xFFFF;
                    xScan = Now;
                }
                else
                {
                    (xVoltage, xCurrent, xGate, xDelta, xBeta1, xBeta2) = (S16(p, 2), S16(p, 4), S16(p, 6), S16(p, 8), S16(p, 10), S16(p, 12));
                }
            });
            Add(0x5A, 0, (p, o) => o.I16(XRayAngle(0, Now)).I16(XRayAngle(1, Now)));
            Add(0x5B, 0, (p, o) => o.I16(xTo[0]).I16(xTo[1]));
            Add(0x5C, 4, (p, o) => { double t = Now; xFrom = new[] { XRayAngle(0, t), XRayAngle(1, t) }; xTo = new double[] { S16(p, 0), S16(p, 2) }; xMoved = t; });
        }

        // ---- identity, user data and settings ----

        /// <summary>
        /// User data word (cmd 06): written words first; then serial number (FFFF), ROM version (FFFE), the
        /// analyser's registers (-19..-34), the number of an I²C box (word 3000+side·200+100); else -1, unwritten.
        /// </summary>
        private void ReadUserData(int field, Reply o)
        {
            if (Pa && field == 0xFFDE)
            {
                foreach (char c in ("FPGA " + (FirmwareVersion / 100.0).ToString("0.00", CultureInfo.InvariantCulture)).PadRight(16))
                    o.B(c);
                return;
            }
            DateTime now = DateTime.Now + clockOffset;
            if (memory.TryGetValue(field, out int value))
                o.I32(value);
            else if (field >= 0xFFC0)
                o.I32((short)field switch
                {
                    -1 => SerialNumber,
                    -2 => RomVersion,
                    -21 => (int)now.TimeOfDay.TotalMilliseconds | (now.IsDaylightSavingTime() ? int.MinValue : 0),
                    -22 => (now.Year * 100 + now.Month) * 100 + now.Day,
                    -25 => FirmwareVersion,
                    -26 => 0x7F000001,
                    -27 => Port,
                    _ => 0,
                });
            else
                o.I32(Enumerable.Range(0, 2).Where(ab => BoxCode(ab) == 0x3C && field >> 2 == 0x3000 + (ab << 9) + 0x100).Select(ab => boxes[ab]).DefaultIfEmpty(-1).First());
        }

        private void WriteUserData(int field, int value)
        {
            switch ((short)field)
            {
                case -1: SerialNumber = value; break;
                case -22: clockDate = value; break;
                case -21: SetClock(() => new DateTime(clockDate / 10000, clockDate / 100 % 100, clockDate % 100).AddMilliseconds(value & 0x7FFFFFFF)); break;
                case -23: clockOffset += TimeSpan.FromMilliseconds(value); break;
                default: memory[field] = value; break;
            }
        }

        private void SetClock(Func<DateTime> time)
        {
            try
            {
                clockOffset = time() - DateTime.Now;
            }
            catch (ArgumentOutOfRangeException) { }
        }

        /// <summary>
        /// Cmd 07 [sub, value]: 0 log-off and 4/5 rate sound only acknowledge; 2 LED scheme, 3 brightness,
        /// 6 expert modes, 8 WiFi mode read (FF) or write; 7 WiFi state and 14 extension board read.
        /// </summary>
        private void Setting(int sub, int value, Reply o)
        {
            if (sub == 0 || sub == 4 || sub == 5)
                return;
            if (value != 0xFF && sub != 7 && sub != 0x14)
                settings[sub] = value;
            o.B(settings.TryGetValue(sub, out int v) ? v : 0);
        }

        /// <summary>
        /// The code GetSensorBox reads: box 524030 + (code &amp; 3F), times 10 plus 1 for bit 7 and plus 2 for
        /// bit 6; FF none; 3C a box that tells its number by I²C.
        /// </summary>
        private int BoxCode(int ab)
        {
            int box = boxes[ab], suffix = box > 999999 ? box % 10 : 0, main = box > 999999 ? box / 10 : box;
            if (box <= 0)
                return 0xFF;
            bool direct = main >= 524030 && main <= 524093 && main != 524090 && main != 524091 && (box <= 999999 || suffix >= 1 && suffix <= 3);
            return direct ? (main - 524030) | (suffix & 1) << 7 | (suffix & 2) << 5 : 0x3C;
        }

        private int ReportBox(int ab)
        {
            int code = replugged[ab] ? 0xFF : BoxCode(ab);
            replugged[ab] = false;
            return code;
        }

        // ---- measuring ----

        /// <summary>
        /// The channel a command reads: on the analysers the range byte names input (bits 6-7) and range
        /// (1000 V, 100 V, DAC 10 V, 25 A, 2.5 A over ±32000 counts), elsewhere the command names the input and the
        /// range byte one of CASSY.ADToVA's ranges. FF keeps the input's last range.
        /// </summary>
        private Chan Channel(int input, int range)
        {
            if (range == 0xFF || range < 0)
                range = lastRange[input] >= 0 ? lastRange[input] : Pa ? input << 6 | 0x20 : 0xC8;
            lastRange[input] = range;
            var c = new Chan { Input = input };
            if (Pa)
            {
                int code = range & 0x23;
                c.Input = range >> 6 & 3;
                c.Current = code < 0x20;
                c.Max = 32767;
                c.Scale = (code == 0x20 ? 1000 : code == 0x21 ? 100 : code == 0x22 ? 10 : code == 0x01 ? 25 : 2.5) / 32000;
                if (code == 0x22)
                    c.Fixed = dac[c.Input] ?? 0;
            }
            else if (voltRanges.TryGetValue(range, out double fs) || (c.Current = currentRanges.TryGetValue(range, out fs)) || (c.Box = boxRanges.TryGetValue(range & ~7, out fs)))
            {
                c.Scale = fs / 2000;
            }
            else if (c.Box = miniDinRanges.Contains(range & ~7))
            {
                c.Scale = 3.3 / 4095;
                c.Zero = Array.IndexOf(miniDinRanges, range & ~7) < 3 ? -0x800 : 0;
            }
            // the voltage micro unit's divider puts 40.3 V where the 30 V range has 30.72 V (its Box52811 ranges)
            if (Type == MicroVoltage)
                c.Scale *= (3.3 + 2.244) / 1.011 / 2 / 30.72 * 1000 / 68;
            // the current micro unit's shunt and divider scale its current ranges by 1.89 (its Box52812 ranges)
            if (Type == MicroCurrent)
                c.Scale *= (3.3 + 2.244) / 1.015 / 2 / 3.072 / 4.7 * 10;
            if (Type == PowerCassy)
            {
                c.Fixed = dac[input];
                c.Generator = input == 0 && fgRunning;
            }
            // the hand-held unit's type K socket: thermo voltage (K) and reference-junction NTC (NTC)
            c.Key = Type != Mobile2 ? null : (range & ~7) is 0x70 or 0x78 ? "K" : (range & ~7) == 0xF8 ? "NTC" : null;
            c.Key ??= Letter(c.Input) + (c.Current ? "I" : "");
            return c;
        }

        /// <summary>
        /// Counts of the channel at time t (the inverse of CASSY.ADToVA), clipped to the converter.
        /// </summary>
        private int Counts(Chan c, double t, ref bool over)
        {
            double ideal = c.Fixed + (c.Generator ? Math.Round(fgAmplitude * Wave(t)) : 0) ?? Math.Round(Sig(c.Key).At(t) / c.Scale) + c.Zero;
            if (ideal > c.Max || ideal < -c.Max - 1)
                over = true;
            return (int)Math.Max(-c.Max - 1, Math.Min(c.Max, ideal));
        }

        /// <summary>
        /// The generator's wave at t, -1..1: sine, square or triangle (asymmetric ones as symmetric, a user waveform as a sine).
        /// </summary>
        private double Wave(double t)
        {
            double s = Math.Sin(2 * Math.PI * fgFrequency * (t - fgStart));
            return fgWave == 2 || fgWave == 3 ? Math.Sign(s) : fgWave == 4 || fgWave == 5 ? Math.Asin(s) * 2 / Math.PI : s;
        }

        /// <summary>
        /// Counts over the last mean time up to t.
        /// </summary>
        private int[] Window(Chan c, double t, ref bool over)
        {
            var v = new int[WindowSamples];
            for (int i = 0; i < v.Length; i++)
                v[i] = Counts(c, t - meanTime + meanTime * (i + 1) / v.Length, ref over);
            return v;
        }

        /// <summary>
        /// Range bits of a channel: 2 over range, 3 under a tenth of full scale, 4 under a third, else 1.
        /// </summary>
        private static int RangeBits(Chan c, IEnumerable<int> counts, bool over)
        {
            double fs = c.Max == 32767 ? 32000 : 2000, x = counts.Max(v => Math.Abs(v - c.Zero));
            return over ? 2 : x < fs / 10 ? 3 : x < fs / 3 ? 4 : 1;
        }

        private void Adc(int input, int range, Reply o)
        {
            bool over = false;
            Chan c = Channel(input, range);
            int v = Counts(c, Now, ref over);
            o.I16(v).Status = RangeBits(c, new[] { v }, over);
        }

        /// <summary>
        /// Min, max, mean·MeanFactor and mean square·RmsFactor in counts (analysers 8 and 125); on the analyser's
        /// input A the mean and mean square in 16.16 fixed point.
        /// </summary>
        private void MinMaxMean(int input, int range, Reply o)
        {
            bool over = false;
            Chan c = Channel(input, range);
            int[] v = Window(c, Now, ref over);
            double mean = v.Average(), square = v.Average(x => (double)x * x);
            if (Pa && input == 0)
                o.I32(mean * 65536).I64(square * 65536);
            else
                o.I16(v.Min()).I16(v.Max()).I16(mean * (Pa ? 8 : 1)).I32(square * (Pa ? 125 : 1));
            o.Status = RangeBits(c, v, over);
        }

        /// <summary>
        /// Mean squares of both channels and the mean product (power) over the mean time. The second range is
        /// on the same input when one is a current range and the other not (U and I of one input), else on the next.
        /// </summary>
        private void RmsPower(int input, int rangeA, int rangeB, Reply o)
        {
            var last = lastPair[input / 2];
            lastPair[input / 2] = (rangeA = rangeA == 0xFF ? last.A : rangeA, rangeB = rangeB == 0xFF ? last.B : rangeB);
            Chan a = Channel(input, rangeA), b = Channel(input, rangeB);
            if (!Pa && a.Current == b.Current)
                b = Channel(input + 1, rangeB);
            bool overA = false, overB = false;
            double t = Now, xx = 0, yy = 0, xy = 0;
            int[] x = Window(a, t, ref overA), y = Window(b, t, ref overB);
            for (int i = 0; i < x.Length; i++)
            {
                xx += (double)x[i] * x[i] / x.Length;
                yy += (double)y[i] * y[i] / x.Length;
                xy += (double)x[i] * y[i] / x.Length;
            }
            if (Pa)
                o.I64(xx * 65536).I64(yy * 65536).I64(xy * 65536);
            else
                o.I32(xx * 1).I32(yy * 1).I32(xy * 1);
            o.Status = RangeBits(a, x, overA) | (RangeBits(b, y, overB) - 1) << 3;
        }

        /// <summary>
        /// Phase of one signal against another in degrees, int.MinValue / 1000 when they differ in frequency.
        /// </summary>
        private double Phase(string keyA, string keyB)
        {
            Signal a = Sig(keyA), b = Sig(keyB);
            double phase = (a.Phase - b.Phase) * 180 / Math.PI;
            bool valid = a.Frequency > 0 && a.Frequency == b.Frequency && a.Amplitude > 0 && b.Amplitude > 0;
            return valid ? phase - 360 * Math.Round(phase / 360) : int.MinValue / 1000.0;
        }

        /// <summary>
        /// Cmd 14/15 [sub]: readings of boxes with their own protocol, from the input's signals in the unit the
        /// Api decodes (second and third values from keys A2, A3).
        /// </summary>
        private void SubCommand(int ab, int sub, Reply o)
        {
            double V(string k) => Sig(Letter(ab) + k).At(Now);
            double v = V("");
            switch (sub)
            {
                case 0x10:
                case 0x90 when boxes[ab] != 5240424: o.B(0).U32(v * 4e6); break;       // reaction time in s, 4 MHz ticks
                case 0x11: o.U32(v > 0 ? 60 / v * 4e6 : 0); break;                     // pulse per minute as period
                case 0x1B: o.I16(v * 100).I16(V("2") * 100); break;                     // humidity %, temperature °C
                case 0x13:
                case 0x0C:
                case 0x4C: o.I16(v).I16(V("2")).I16(V("3")); break;                    // ECG, acceleration x y z
                case 0x60:
                case 0x61: o.U16(sub == 0x60 ? v : V("2")); break;
                case 0x6A: o.U32(v / 0.045); break;                                     // illuminance in lx
                case 0x6C:
                case 0x6D: highRange[ab] = sub == 0x6C; break;
                case 0x6E: o.U16(v / (highRange[ab] ? 4 : 1)); break;
                case 0x71: o.U32((long)Math.Round(v * 6400) & 0xFFFFFF); break;         // pressure hPa
                case 0x72: o.I16(V("2") * 256); break;
                case 0x75: o.U32(0x1000000 | (long)Math.Round(v * 4096) & 0xFFFFFF); break;
                case 0x76: o.I16((V("2") - 42.5) * 480); break;
            }
        }

        // ---- oscilloscope ----

        private void ResetOscilloscope(double dt, int pre, int count, int trigger, int level, int mask)
        {
            (oscDt, oscPre, oscCount, oscTrigger, oscLevel, oscMask) = (Math.Max(dt, 1e-6), pre, count, trigger, level, mask);
            oscStart = oscStop = oscTrig = null;
            Array.Clear(oscRead, 0, oscRead.Length);
        }

        /// <summary>
        /// Input the trigger watches (sensor or input A/B, analyser trigger on A), or -1 for none.
        /// </summary>
        private int TriggerInput()
        {
            int source = oscTrigger & 0x1E;
            return source == 0x08 || source == 0x10 || source == 0x18 ? 0 : source == 0x0A || source == 0x1A ? 1 : -1;
        }

        /// <summary>
        /// Samples acquired: the trigger is the first crossing of the level (rising or falling) on the trigger
        /// input sampled at the interval since the start; samples follow it in real time.
        /// </summary>
        private int Acquired()
        {
            if (oscStart == null)
                return 0;
            double end = oscStop ?? Now;
            if (oscTrig == null)
            {
                bool over = false;
                Chan c = Channel(TriggerInput(), -1);
                for (int n = 0, before = Counts(c, oscScanned, ref over); oscTrig == null && oscScanned + oscDt <= end && n < 1000000; n++)
                {
                    int after = Counts(c, oscScanned += oscDt, ref over);
                    if ((oscTrigger & 1) != 0 ? before < oscLevel && after >= oscLevel : before > oscLevel && after <= oscLevel)
                        oscTrig = oscScanned;
                    before = after;
                }
                if (oscTrig == null)
                    return 0;
            }
            return oscPre + (int)Math.Min(oscCount - oscPre, Math.Max(0, Math.Floor((end - oscTrig.Value) / oscDt) + 1));
        }

        private int OscState()
        {
            int n = Acquired();
            return oscStart == null || oscStop != null ? 2 : oscTrig == null ? 1 : n >= oscCount ? 2 : 0;
        }

        /// <summary>
        /// State, then samples first, first+step, ... of the acquired ones (sample i at trigger + (i - pretrigger)·dt)
        /// in the stream OscTimerCASSY decodes: 7-bit deltas, 13-bit or 16-bit values, 0x20 at the end.
        /// </summary>
        private int OscSamples(int input, int range, int first, int count, int step, Reply o)
        {
            int n = Acquired(), sent = 0, previous = 0;
            bool over = false;
            Chan c = Channel(input, range);
            o.B(OscState());
            for (int i = Math.Max(0, first); i < n && sent < count; i += Math.Max(1, step), sent++)
            {
                int v = Counts(c, oscTrig.Value + (i - oscPre) * oscDt, ref over), d = v - previous;
                if (d >= -64 && d < 64)
                    o.B(0x80 | d & 0x7F);
                else if (v >= -4096 && v < 4096)
                    o.B(v >> 8 & 0x1F).B(v);
                else
                    o.B(0x30).I16(v);
                previous = v;
            }
            o.B(0x20);
            return sent;
        }

        /// <summary>
        /// Cmd 72/73: the next samples of a channel (input A/B, sensor A/B by the range) after skipping some.
        /// </summary>
        private void OscRead2(int ab, int range, int skip, int count, Reply o)
        {
            int ch = ab + (Channel(ab, range).Box ? 2 : 0);
            oscRead[ch] += skip;
            oscRead[ch] += OscSamples(ab, range, oscRead[ch], count, 1, o);
        }

        // ---- timers ----

        private void ResetTimer(int ab, byte[] p, bool v2)
        {
            var t = timers[ab] = new TimerState { Mode = p[0] & 0x7F };
            int count = v2 ? S32(p, 1) : S16(p, 1), k = v2 ? 5 : 3;
            switch (t.Mode)
            {
                case 1: case 6: case 12: t.Gate = S32(p, 1) / 100.0; break;                  // counters: gate in 10 ms
                case 3: case 4: case 5: case 10: t.Count = count; t.E = p[k]; t.F = p[k + 1]; break;
                case 8: t.Count = count; t.Gate = p[k] / 100.0; t.E = p[k + 1]; break;
                case 9: t.Count = count; t.E = p[k]; break;
            }
            if ((p[0] & 0x80) != 0)
                t.Start = Now;
        }

        private static bool Counter(TimerState t) => t.Mode == 1 || t.Mode == 6 || t.Mode == 12;

        private double TimerEnd(TimerState t) => Math.Min(t.Stop ?? Now, Counter(t) && t.Gate > 0 ? t.Start.Value + t.Gate : double.MaxValue);

        /// <summary>
        /// Edges of timer input E (signal of the side's input) or F (key AF/BF) since the timer started: rising
        /// ones for counters, those chosen by TimerEdges (1 rising, 2 falling, 3 both) for recorders, at most Count.
        /// </summary>
        private IEnumerable<(double Time, bool Rising)> TimerEdges(int ab, int ef)
        {
            var t = timers[ab];
            if (t.Start == null)
                return Enumerable.Empty<(double, bool)>();
            int mask = Counter(t) ? (ef == 0 ? 1 : 0) : ef == 0 ? t.E : t.F;
            var edges = Sig(Letter(ab) + (ef == 0 ? "" : "F")).Edges(t.Start.Value, TimerEnd(t)).Where(e => (mask & (e.Rising ? 1 : 2)) != 0);
            return t.Count > 0 ? edges.Take(t.Count) : edges;
        }

        /// <summary>
        /// TimerStates: 0 running, 3 stopped (not started, stopped, gate over, all edges recorded).
        /// </summary>
        private int TimerStatus(int ab)
        {
            var t = timers[ab];
            bool done = t.Start == null || t.Stop != null || Counter(t) && t.Gate > 0 && Now >= t.Start + t.Gate
                || !Counter(t) && t.Count > 0 && TimerEdges(ab, 0).Count() >= t.Count;
            return done ? 3 : 0;
        }

        /// <summary>
        /// Cmd 27/28: mode, state, then gate time run (10 ms) and count for counters, time (0.25 µs) and edges of
        /// E and F for recorders, time and 0 else.
        /// </summary>
        private void ReadTimer(int ab, Reply o)
        {
            var t = timers[ab];
            double run = t.Start == null ? 0 : TimerEnd(t) - t.Start.Value;
            o.B(t.Mode).B(TimerStatus(ab));
            if (Counter(t))
                o.U32(run * 100).U32(TimerEdges(ab, 0).Count());
            else if (t.Mode >= 3 && t.Mode <= 5 || t.Mode >= 8 && t.Mode <= 10)
                o.N((long)(run / 0.25e-6), 4).I16(TimerEdges(ab, 0).Count()).I16(TimerEdges(ab, 1).Count());
            else
                o.N((long)(run / 0.25e-6), 4).I32(0);
        }

        /// <summary>
        /// State, then records [edge code (0 rising, 1 falling; +80 with the overflow count first), time in ticks]
        /// of the edges first.. of input E or F, then FF. Returns the records sent.
        /// </summary>
        private int TimerArray(int ab, int ef, int first, int count, double tick, Reply o)
        {
            var t = timers[ab];
            int sent = 0;
            o.B(TimerStatus(ab));
            foreach (var e in TimerEdges(ab, ef).Skip(first).Take(count))
            {
                long ticks = (long)((e.Time - t.Start.Value) / tick);
                if (ticks >> 32 != 0)
                    o.B(e.Rising ? 0x80 : 0x81).N(ticks >> 32, 4);
                else
                    o.B(e.Rising ? 0 : 1);
                o.N(ticks, 4);
                sent++;
            }
            o.B(0xFF);
            return sent;
        }

        /// <summary>
        /// Spectrum: every event (rising edge of E) is a pulse as high as the signal's crest; 2048 channels
        /// span 0..5 V; count values of delta channels each from start, ended by 0x20.
        /// </summary>
        private void Mca(int ab, int start, int count, int delta, Reply o)
        {
            Signal s = Sig(Letter(ab));
            int events = TimerEdges(ab, 0).Count(), channel = (int)Math.Max(0, Math.Min(2047, (s.Offset + s.Amplitude) / 5 * 2048));
            o.B(TimerStatus(ab));
            for (int j = 0; j < count; j++)
            {
                int low = start + j * Math.Max(1, delta), v = channel >= low && channel < low + Math.Max(1, delta) ? Math.Min(events, 0x1FFF) : 0;
                if (v < 0x80)
                    o.B(0x80 | v);
                else
                    o.B(v >> 8).B(v);
            }
            o.B(0x20);
        }

        // ---- outputs, machine test, X-ray ----

        /// <summary>
        /// Samples in a waveform stream (cmd 33): a packed byte 01xxxxxx holds two.
        /// </summary>
        private static int WaveformSamples(byte[] p)
        {
            int n = 0;
            for (int i = 0; i < p.Length; i++)
            {
                n += (p[i] & 0xC0) == 0x40 ? 2 : 1;
                i += (p[i] & 0xE0) == 0 || (p[i] & 0xF8) == 0x38 ? 1 : p[i] == 0x30 ? 2 : 0;
            }
            return n;
        }

        /// <summary>
        /// Machine id of cmd 3B for Dut: number and region (1 NA, 2 SA) in bits 40 to 61, checksum 1; 0 without one.
        /// </summary>
        private long DutId()
        {
            if (string.IsNullOrEmpty(Dut))
                return 0;
            int region = Dut.EndsWith("NA") ? 1 : Dut.EndsWith("SA") ? 2 : 0;
            return (long)(region << 20 | int.Parse(Dut.Substring(1, Dut.Length - (region > 0 ? 3 : 1)), CultureInfo.InvariantCulture)) << 40 | 1;
        }

        /// <summary>
        /// Machine values: speed (key N, 1/min), torque (mean of D), angular acceleration, U and I RMS of input A,
        /// power (of the whole machine: √3 times that of the line values for three phases, parameter 0105 MachinePhases 3),
        /// phase, frequency, mean U, I and power of the excitation at input C.
        /// </summary>
        private double[] MtsReadings()
        {
            double t = Now;
            double Mean(Func<double, double> f) => Enumerable.Range(1, WindowSamples).Average(i => f(t - meanTime + meanTime * i / WindowSamples));
            Signal u = Sig("A"), i = Sig("AI"), n = Sig("N"), uc = Sig("C"), ic = Sig("CI");
            double phase = Phase("A", "AI");
            return new[]
            {
                n.At(t), Mean(Sig("D").At), (n.At(t) - n.At(t - 1e-3)) / 1e-3 * 2 * Math.PI / 60,
                Math.Sqrt(Mean(x => u.At(x) * u.At(x))), Math.Sqrt(Mean(x => i.At(x) * i.At(x))),
                Mean(x => u.At(x) * i.At(x)) * (mts.TryGetValue(0x105, out int phases) && phases == 3 ? Math.Sqrt(3) : 1),
                phase < -180 ? 0 : phase, u.Frequency, Mean(uc.At), Mean(ic.At), Mean(x => uc.At(x) * ic.At(x)),
            };
        }

        /// <summary>
        /// Cmd 3A [param, value]: with 80 in the parameter a write; else a read of the machine values (as
        /// floats) or of what was written (0 before).
        /// </summary>
        private void MtsParameter(int parameter, int value, Reply o)
        {
            int k = Array.IndexOf(new[] { 0x0700, 0x0800, 0x0900, 0x1400, 0x1500, 0x1600, 0x1700, 0x1800, 0x1900, 0x1A00, 0x1B00 }, parameter);
            if ((parameter & 0x80) != 0)
                mts[parameter & ~0x80] = value;
            else if (k >= 0)
                o.F(MtsReadings()[k]);
            else
                o.I32(mts.TryGetValue(parameter, out int v) ? v : 0);
        }

        /// <summary>
        /// Goniometer angle (steps of 0.1°) moving at 10° per second toward the set one.
        /// </summary>
        private double XRayAngle(int i, double t)
        {
            double d = xTo[i] - xFrom[i], r = 100 * (t - xMoved);
            return xFrom[i] + Math.Max(-r, Math.Min(r, d));
        }

        /// <summary>
        /// Cmd 94 [index]: the settings, then step and steps of the scan (index &lt; 0) or the count at a scan
        /// point: the rate of input A (1/s) over the gate time, -1 for points not yet measured.
        /// </summary>
        private void XRayMemory(int index, Reply o)
        {
            int steps = xDelta != 0 ? (xBeta2 - xBeta1) / xDelta + 1 : 0;
            double gate = xGate <= 0 ? (xGate + 5) / 10.0 : xGate;
            int step = (xMode & 0x20) != 0 ? (int)Math.Min(steps, (Now - xScan) / gate) : 0;
            o.N(xMode, 2).I16(xVoltage).I16(xCurrent).I16(xGate).I16(xDelta).I16(xBeta1).I16(xBeta2);
            if (index < 0)
                o.I16(step).I16(steps);
            else
                o.I32(index < step ? Math.Abs(Sig("A").At(xScan + (index + 0.5) * gate)) * gate : -1);
        }
    }
}
