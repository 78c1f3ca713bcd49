using System;
using System.ComponentModel;
using System.Text;
using WELVAVEX.Api.IOs;
using SPB = WELVAVEX.Api.Properties.Resources;

namespace WELVAVEX.Api
{
    using Math = System.Math;

    /// <summary>
    /// Represents a 4-channel «PowerAnalyser with or without DAC». Provides
    /// access to features like measuring RMS, adjustable DAC outputs, function
    /// generator (with DAC model), LCD brightness settings, clock functions and
    /// user level selection.
    /// </summary>

    [Browsable(false)]
    [DesignTimeVisible(false)]
    public class PowerAnalyser : OscTimerCASSY, IPowerAnalyser, IRelay, IDacModes, IFunctionGenerator, IDataLogger, ILcd, IExpertModes, IWiFi, IPreciseClock, IClock, ILogOff, IDemoCounter, ISerialNumber, IFirmware, IDisplay, IFpgaVersion
    {
        #region IRelay Members
        /// <summary>
        /// Cache of the last relay state requested through SetRelay; the Relay getter returns this
        /// field and does not ask the device.
        /// </summary>
        private bool relay = false;
        #endregion

        #region IFunctionGenerator Members
        /// <summary>
        /// Flag set of what has been loaded into the function generator: InitFunctionGenerator
        /// resets it to None for Waveforms.Invalid and otherwise ORs in Init, SetDac also ORs in
        /// Init, and SendWaveformArray ORs in UserWaveform.
        /// </summary>
        private FunctionGeneratorInitStates functionGeneratorInitStatus = FunctionGeneratorInitStates.None;
        /// <summary>
        /// Status byte from the most recent GetFunctionGeneratorCounter exchange; nothing else
        /// writes it.
        /// </summary>
        private FunctionGeneratorStates functionGeneratorStatus;
        #endregion

        #region Variables
        /// <summary>
        /// Last output limits passed to the raw SetLimits overload, in DAC units. GetMinLimit and
        /// GetMaxLimit convert these cached values instead of querying the device, and SetLimits
        /// compares new values against them to skip repeated sends.
        /// </summary>
        int minLimit;
        int maxLimit;
        #endregion

        #region Public properties
        /// <summary>
        /// Holds the title of the CASSY that will be shown in CASSY
        /// Lab. Overrides CASSY.Text.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [Browsable(false)]
        public override string Text { get { return BoardType != BoardTypes.PowerAnalyserDAC ? SPB.DevicePowerAnalyser : SPB.DevicePowerAnalyserPlus; } }

        /// <summary>
        /// Gets the type of the class to be used by CassysLab to identify
        /// which DLLs have to be loaded. Overrides CASSY.CASSYClassType.
        /// </summary>
        /// <value>
        /// The type of the CASSY class.
        /// </value>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.PowerAnalyser; } }

        /// <summary>
        /// Gets the FPGA version of the indicated CASSY object.
        /// </summary>
        /// <value>
        /// The FPGA version.
        /// </value>
        public string FpgaVersion { get { return GetFpgaVersion(); } }

        [Browsable(false)]
        public override bool IsCascadeable { get { return false; } }

        [Browsable(false)]
        public override double MinIntervalTime { get { return 1e-6; } }

        [Browsable(false)]
        public override int MaxOscilloscopeCount { get { return Int32.MaxValue; } }

        [Browsable(false)]
        public override int MaxPretriggerCount { get { return 50000; } }
        #endregion

        #region IFunctionGenerator properties
        /// <summary>
        /// Determines whether the function generator will be initialized.
        /// </summary>
        /// <returns>
        /// True if the function generator will be initialized.
        /// </returns>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FunctionGeneratorInitStates FunctionGeneratorInitStatus { get { return functionGeneratorInitStatus; } set { functionGeneratorInitStatus = value; } }
        /// <summary>
        /// Returns the cached status without a device exchange, so it is only as fresh as the last
        /// read of FunctionGeneratorCounter.
        /// </summary>
        [Browsable(false)]
        public FunctionGeneratorStates FunctionGeneratorStatus { get { return functionGeneratorStatus; } }
        /// <summary>
        /// Gets the actual value of the counter. This is the same as GetFunctionGeneratorStatus().Counter.
        /// </summary>
        /// <value>
        /// The counter value (16 bit signed integer).
        /// </value>
        [Browsable(false)]
        public int FunctionGeneratorCounter { get { return GetFunctionGeneratorCounter(); } }
        #endregion

        #region IDataLogger properties
        /// <summary>
        /// True only when the connection is USB; DataPath then reports the DriveName of the device.
        /// </summary>
        [Browsable(false)]
        public bool DataLoggerEnabled { get { return Connection == Connection.Usb; } }

        [Browsable(false)]
        public bool DataLoggerComplete { get { return true; } }

        [Browsable(false)]
        public string DataPath { get { return DriveName; } }
        #endregion

        #region IDataLogger methods
        /// <summary>
        /// Creates a new DataLogger on every call.
        /// </summary>
        public DataLogger GetDataLogger(ILineCounter lineCounter)
        {
            return new DataLogger();
        }
        #endregion

        #region ILcd properties
        /// <summary>
        /// Gets or sets the LCD brightness. Value: 0 to 1.
        /// </summary>
        /// <value>
        /// The LCD brightness.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LcdBrightness { get { return GetLcdBrightness(); } set { SetLcdBrightness(value); } }
        #endregion

        #region IExpertModes properties
        /// <summary>
        /// Gets or sets the expert mode flags of this <see cref="PowerAnalyser"/>.
        /// </summary>
        /// <value>
        /// The expert mode flags.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ExpertModes ExpertModes { get { return GetExpertModes(); } set { SetExpertModes(value); } }
        /// <summary>
        /// Each of these boolean properties is a view onto one bit of ExpertModes. A read costs one
        /// device exchange, and a write costs two: a read of the current flags followed by a write
        /// of the changed set.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ExpertMode { get { return GetExpertMode(); } set { SetExpertMode(value); } }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ScreenshotMode { get { return GetScreenshotMode(); } set { SetScreenshotMode(value); } }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CalculatorMode { get { return GetCalculatorMode(); } set { SetCalculatorMode(value); } }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DiagramMode { get { return GetDiagramMode(); } set { SetDiagramMode(value); } }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ClockVisible { get { return GetClockVisible(); } set { SetClockVisible(value); } }
        #endregion

        #region IWiFi properties
        /// <summary>
        /// WiFiAvailable, WiFiAssociated and WiFiConnected each make their own exchange for the
        /// same status byte, so reading all three takes three exchanges and the answers may come
        /// from different moments.
        /// </summary>
        [Browsable(false)]
        public bool WiFiAvailable { get { return GetWiFiAvailable(); } }
        [Browsable(false)]
        public bool WiFiAssociated { get { return GetWiFiAssociated(); } }
        [Browsable(false)]
        public bool WiFiConnected { get { return GetWiFiConnected(); } }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public WiFiMode WiFiMode { get { return GetWiFiMode(); } set { SetWiFiMode(value); } }
        /// <summary>
        /// These WiFi values are device values read through GetInt at fixed negative offsets;
        /// MacAddress combines two of them through GetLong.
        /// </summary>
        [Browsable(false)]
        public int WiFiRssi { get { return GetInt(-24); } }
        [Browsable(false)]
        public int WiFiVersion { get { return GetInt(-25); } }
        [Browsable(false)]
        public int IPAddress { get { return GetInt(-26); } }
        [Browsable(false)]
        public long MacAddress { get { return GetLong(-27); } }
        [Browsable(false)]
        public int WiFiSequenceNumber { get { return GetInt(-29); } }
        /// <summary>
        /// The raw Int32 is cast straight to the enum, so a value with no named member passes
        /// through unchanged.
        /// </summary>
        [Browsable(false)]
        public WiFiBatchStatus WiFiBatchStatus { get { return (WiFiBatchStatus)GetInt(-30); } }
        [Browsable(false)]
        public int WiFiOtaPercent { get { return GetInt(-31); } }
        [Browsable(false)]
        public int WebSocketCount { get { return GetInt(-32); } }
        #endregion

        #region IPreciseClock properties
        /// <summary>
        /// Gets or sets the RTC calibration frequency.
        /// </summary>
        /// <value>
        /// The RTC calibration frequency.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double RtcCalibrationFrequency { get { return GetRtcCalibrationFrequency(); } set { SetRtcCalibrationFrequency(value); } }
        #endregion

        #region Private properties
        /// <summary>
        /// Gets or sets the date and time of the CASSY.
        /// </summary>
        /// <value>
        /// The date and time.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime DateTime { get { return GetDateTime(-21); } set { SetDateTime(-21, value); } }
        /// <summary>
        /// Gets or sets the calibration date and time of the CASSY.
        /// </summary>
        /// <value>
        /// The calibration date and time.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime CalibrationDateTime { get { return GetDateTime(-19); } set { SetDateTime(-19, value); } }
        /// <summary>
        /// The setter ignores the assigned value and always stores 0 in the base delay, while the
        /// getter reads the base value.
        /// </summary>
        protected override int TxdDelay { get { return base.TxdDelay; } set { base.TxdDelay = 0; } }
        #endregion

        #region IRelay Members
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Relay { get { return relay; } set { SetRelay(value); } }
        #endregion

        #region Parameters
        internal override double MeanFactor { get { return 8; } }
        internal override double RmsFactor { get { return 125; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PowerAnalyser"/> class.
        /// </summary>
        public PowerAnalyser() : this(null) { }
        /// <summary>
        /// Both public constructors end here; the protected constructor below repeats the same
        /// setup with a caller-chosen product id.
        /// </summary>
        public PowerAnalyser(System.ComponentModel.IContainer container)
            : base(container, Pids.PowerAnalyserCASSY, null, 1)
        {
            // Both directions use 64-byte USB reports.
            UsbInReportSize = UsbOutReportSize = 64;
            // These are the limits InitializeNewHardware sends, so the cache and the device agree
            // after initialisation.
            minLimit = -16384;
            maxLimit = 16383;
        }
        /// <summary>
        /// Lets a derived class reuse this setup under another product id, with the same report
        /// size and initial limits as the public constructor.
        /// </summary>
        protected PowerAnalyser(Pids pid) : base(null, pid, null, 1)
        {
            UsbInReportSize = UsbOutReportSize = 64;
            minLimit = -16384;
            maxLimit = 16383;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Creates one IO object for each index from 0 to 8 of this device and inserts each at
        /// indexCASSY; DrawGraphic looks them up again by these indexes.
        /// </summary>
        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 0));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 1));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 2));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 3));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 4));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 5));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 6));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 7));
            cassyios.Insert(indexCASSY, WELVAVEX.Api.IOs.CASSYIO.Create(this, 8));
        }
        /// <summary>
        /// Draws the housing, then inputs A to D from indexes 0 to 3, then the outputs from indexes
        /// 5 upward on a DAC board only; the invalid overlay comes last when Valid is false.
        /// </summary>
        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            // plus is true only for BoardTypes.PowerAnalyserDAC, which InitializeNewHardware
            // derives from the low three bits of the board status.
            bool plus = BoardType == BoardTypes.PowerAnalyserDAC;

            g.DrawPowerAnalyser(plus);
            var ioA = cassyios[this, 0];
            var ioB = cassyios[this, 1];
            var ioC = cassyios[this, 2];
            var ioD = cassyios[this, 3];
            CASSYIO ioO = cassyios[this, 4];
            var ioU = cassyios[this, 5];
            var ioV = cassyios[this, 6];
            var ioW = cassyios[this, 7];
            var ioX = cassyios[this, 8];
            var ioY = cassyios[this, 9];
            // Any IO may be missing from the collection, so every lookup result is checked for
            // null before drawing.
            if (ioA != null) ioA.DrawGraphic(g, g.PowerAnalyserInputA);
            if (ioB != null) ioB.DrawGraphic(g, g.PowerAnalyserInputB);
            if (ioC != null) ioC.DrawGraphic(g, g.PowerAnalyserInputC);
            if (ioD != null) ioD.DrawGraphic(g, g.PowerAnalyserInputD);

            // Retried on every draw until the four outputs U to X (AB 5 to 8) exist with at least
            // one channel; the && stops at the first one missing.
            if (!uvwxyVisibilityInitialized)
                uvwxyVisibilityInitialized = SetIOVisibility(ioU, plus) && SetIOVisibility(ioV, plus) && SetIOVisibility(ioW, plus) && SetIOVisibility(ioX, plus);

            // Only the DAC board draws the outputs, and the two board types draw the base line at
            // different positions.
            if (plus)
            {
                if (ioU != null) ioU.DrawGraphic(g, g.PowerAnalyserOutputU);
                if (ioV != null) ioV.DrawGraphic(g, g.PowerAnalyserOutputV);
                if (ioW != null) ioW.DrawGraphic(g, g.PowerAnalyserOutputW);
                if (ioX != null) ioX.DrawGraphic(g, g.PowerAnalyserOutputX);
                if (ioY != null) ioY.DrawGraphic(g, g.PowerAnalyserOutputY);
                g.DrawBaseLine("727 110");
            }
            else
            {
                g.DrawBaseLine("727 100");
            }

            // Drawn after all other parts, so the invalid marker covers the full area.
            if (!Valid) g.DrawInvalid(g.FullRect);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Records whether SetIOVisibility has succeeded for all four outputs U to X.
        /// InitializeNewHardware clears it, so a board of another type has its visibility applied
        /// again on the next draw.
        /// </summary>
        bool uvwxyVisibilityInitialized = false;

        /// <summary>
        /// Shows output io and its first channel on a DAC board and hides them otherwise. A hidden
        /// first channel is also deselected, while on a DAC board its selection is kept. Returns
        /// false when io is null or has no channels, so the caller tries again later.
        /// </summary>
        bool SetIOVisibility(WELVAVEX.Api.IOs.CASSYIO io, bool plus)
        {
            if (io != null && io.Count > 0)
            {
                io[0].Selected = plus && io[0].Selected;
                io[0].Visible = plus;
                io.Visible = plus;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Brings newly detected hardware into a known state in this order: base setup, board type
        /// and version from the board status, oscilloscope stop, all four DAC outputs set to no
        /// input with gain Off, output limits, and a function generator reset with
        /// Waveforms.Invalid, which also sets FunctionGeneratorInitStatus to None.
        /// </summary>
        protected override void InitializeNewHardware()
        {
            base.InitializeNewHardware();
            int boardId = GetExternalBoardStatus();
            // Bits 0 to 2 give the board type and bits 3 to 5 the board version; a status of 0x0B
            // (binary 001011) gives type 3 and version 1.
            BoardType = (BoardTypes)(boardId & 7);
            BoardVersion = (boardId >> 3) & 7;
            StopOscilloscope(false);
            // Indexes 0 to 3 cover the four DAC outputs; SetDacMode reports a failure on output i
            // as output i + 4.
            for (int i = 0; i < 4; i++)
                SetDacMode(i, DacInput.None, DacGain.Off);
            // The cached limits are cleared first, so the comparison inside SetLimits always lets
            // the constructor values through to the device.
            minLimit = maxLimit = 0;
            SetLimits(0, -16384, 16383);
            InitFunctionGenerator(Waveforms.Invalid, 0, 0, 0, 0);
            uvwxyVisibilityInitialized = false;
        }
        /// <summary>
        /// Sets the assertivity of the relay.
        /// </summary>
        /// <param name="value">
        ///   <b>true</b> = connection between mains and socket is done<br/>
        ///   <b>false</b> = connection is interrupted
        /// </param>
        private void SetRelay(bool value)
        {
            // The getter returns this cached value, and the relay state is never read from the
            // device.
            relay = value;
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x2B, 1))
            {
                txd.AddByte(value ? 1 : 0);
                if (!txd.Send()) throw new CASSYException(SPB.InvalidRelay);
            }
        }
        /// <summary>
        /// Sends the output index, then the input source and gain for that output. SetDacVoltage
        /// uses the same command 0x37, and the two payloads differ in bit 7 of the first byte.
        /// </summary>
        public void SetDacMode(int xy, DacInput input, DacGain gain)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x37, 1))
            {
                txd.AddByte(xy);
                txd.AddByte((int)input);
                txd.AddByte((int)gain);
                if (!txd.Send()) throw new CASSYException(SPB.InvalidOutput, xy + 4);
            }
        }
        public void SetDacVoltage(int xy, double voltage)
        {
            // Volts are scaled so that 10 V gives 32000: 2.5 V becomes 8000 and -10 V becomes
            // -32000. Anything beyond about ±10.24 V is clamped to the Int16 range below; for
            // example 12 V gives 38400 and is sent as 32767.
            int value = (int)Math.Round(voltage / 10 * 32000);
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x37, 1))
            {
                txd.AddByte(xy | 128);
                txd.AddInt16(Math.Max(-32768, Math.Min(32767, value)));
                if (!txd.Send()) throw new CASSYException(SPB.InvalidOutput, xy + 4);
            }
        }
        /// <summary>
        /// Sends one range byte and a filter on/off byte; no reply value is read.
        /// </summary>
        public void SetSignalFilter(CASSYRanges range, bool filter)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x38, 1))
            {
                txd.AddByte((int)range);
                txd.AddByte(filter ? 1 : 0);
                if (!txd.Send()) throw new CASSYException(SPB.InputNotReady);
            }
        }
        /// <summary>
        /// The reply carries frequency and phase as Int32 values in thousandths, at byte offsets 1
        /// and 5.
        /// </summary>
        public FrequencyPhase GetFrequencyPhase(CASSYRanges range1, CASSYRanges range2)
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x39, 9))
            {
                rxd.AddByte((int)range1);
                rxd.AddByte((int)range2);
                if (!rxd.Send()) throw new CASSYException(SPB.InputsNotReady);
                // A raw 50000 gives 50.0.
                double frequency = (rxd.GetInt32(1) / 1000.0);
                // Raw phase values of -180000 or below give NaN in place of a phase; -90000 gives
                // -90.0.
                double phase = rxd.GetInt32(5) > -180000 ? rxd.GetInt32(5) / 1000.0 : Double.NaN;
                return new FrequencyPhase(frequency, phase);
            }
        }
        /// <summary>
        /// Sends command 0x07 with the two bytes 0 and 0; no reply value is read.
        /// </summary>
        public override void LogOff()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 1))
            {
                rxd.AddByte(0);
                rxd.AddByte(0);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidLogOff);
            }
        }
        /// <summary>
        /// Returns the reply byte at offset 1; InitializeNewHardware splits it into board type and
        /// version.
        /// </summary>
        public int GetExternalBoardStatus()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(0x14);
                rxd.AddByte(0x04);
                if (!rxd.Send()) throw new CASSYException(SPB.ErrorReadingValue);
                return rxd.GetByte(1);
            }
        }
        /// <summary>
        /// Only abxy 0 is measured here, and the command formula then reduces to 0x16; every other
        /// index goes to the base class.
        /// </summary>
        public override MinMaxMean GetMinMaxMeanInput(int abxy, CASSYRanges range)
        {
            if (abxy != 0) return base.GetMinMaxMeanInput(abxy, range); // PWA input/output A handled here
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x16 + (abxy & 1) + 40 * (abxy & 2), 13))
            {
                rxd.AddByte((int)range);
                if (!rxd.Send(RangeTimeout)) throw new CASSYException(SPB.InputNotReady, abxy);
                // Mean and mean square arrive as fixed-point numbers with 16 fraction bits, hence
                // the division by 65536. The square root is taken before ADToVA converts the
                // result with the range.
                double mean = CASSY.ADToVA(rxd.GetInt32(1) / 65536.0, range);
                double rms = CASSY.ADToVA(Math.Sqrt(rxd.GetInt64(5) / 65536.0), range);
                // This exchange does not supply min and max, so both are returned as 0.
                return new MinMaxMean(0, 0, mean, rms);
            }
        }
        /// <summary>
        /// Command 0x18 serves abxy 0 and 1, and 0x68 serves 2 and 3, because 40 * (abxy &amp; 2)
        /// adds 80 for the upper pair.
        /// </summary>
        public override RmsPower GetRmsPowerInput(int abxy, CASSYRanges rangeA, CASSYRanges rangeB)
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x18 + 40 * (abxy & 2), 25))
            {
                rxd.AddByte((int)rangeA);
                rxd.AddByte((int)rangeB);
                if (!rxd.Send(RangeTimeout)) throw new CASSYException(SPB.InputsNotReady);
                // The three Int64 fields at offsets 1, 9 and 17 are fixed-point values with 16
                // fraction bits.
                double powerA = rxd.GetInt64(1) / 65536.0;
                double powerB = rxd.GetInt64(9) / 65536.0;
                double product = rxd.GetInt64(17) / 65536.0;
                // If either squared value comes back negative, sign becomes -1. The magnitudes are
                // used for the roots, so Math.Sqrt never receives a negative number.
                double sign = powerA < 0 || powerB < 0 ? -1 : 1;
                double rmsA = CASSY.ADToVA(Math.Sqrt(Math.Abs(powerA)), rangeA);
                double rmsB = CASSY.ADToVA(Math.Sqrt(Math.Abs(powerB)), rangeB);
                // The product is converted twice, once with each range, so it carries the scaling
                // of both channels.
                product = CASSY.ADToVA(CASSY.ADToVA(product, rangeA), rangeB);
                return new RmsPower(rmsA, rmsB, product, sign);
            }
        }
        /// <summary>
        /// Reads an output back through the ADC path, using the same index.
        /// </summary>
        private int GetDac(int xy, CASSYRanges range)
        {
            return GetAdc(xy, range);
        }
        /// <summary>
        /// Sends a raw DA value with the range and, once the send succeeds, ORs Init into
        /// FunctionGeneratorInitStatus.
        /// </summary>
        public void SetDac(int xy, CASSYRanges range, int value)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x30, 1))
            {
                txd.AddByte((int)range);
                txd.AddInt16(value);
                if (!txd.Send()) throw new CASSYException(SPB.InvalidOutput, xy + 4);
                FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.Init;
            }
        }
        /// <summary>
        /// Converts the raw read-back value with the same range that was used to read it.
        /// </summary>
        public double GetOutput(int xy, CASSYRanges range)
        {
            return CASSY.ADToVA(GetDac(xy, range), range);
        }
        public void SetOutput(int xy, CASSYRanges range, double value)
        {
            SetDac(xy, range, CASSY.VAToDA(value, range));
        }
        /// <summary>
        /// Gets the value in [V] of the lower limit for the DAC-output.
        /// </summary>
        /// <param name="xy">Output XY [0..3]</param>
        /// <param name="range">Range</param>
        public double GetMinLimit(int xy, CASSYRanges range)
        {
            // Converts the cached limit; no device exchange takes place.
            return CASSY.ADToVA(minLimit, range);
        }
        /// <summary>
        /// Gets the value in [V] of the upper limit for the DAC-output.
        /// </summary>
        /// <param name="xy">Output XY [0..3]</param>
        /// <param name="range">Range</param>
        public double GetMaxLimit(int xy, CASSYRanges range)
        {
            return CASSY.ADToVA(maxLimit, range);
        }
        /// <summary>
        /// Converts both limits with the range, then the raw overload sends them only if they
        /// differ from the cached pair.
        /// </summary>
        public void SetLimits(int xy, CASSYRanges range, double min, double max)
        {
            SetLimits(xy, CASSY.VAToDA(min, range), CASSY.VAToDA(max, range));
        }
        protected void SetLimits(int xy, int min, int max)
        {
            // Only a change to either limit triggers an exchange, and the cache is updated before
            // the send; calling twice with the same values sends once.
            if (min != minLimit || max != maxLimit)
            {
                minLimit = min;
                maxLimit = max;
                using (CASSYBuffer txd = new CASSYBuffer(this, 0x31, 1))
                {
                    txd.AddInt16(min);
                    txd.AddInt16(max);
                    if (!txd.Send()) throw new CASSYException(SPB.InvalidOutput, 9);
                }
            }
        }
        /// <summary>
        /// Sends waveform, frequency, amplitude, offset and ratio in one exchange. Passing
        /// Waveforms.Invalid resets FunctionGeneratorInitStatus to None, and any other waveform
        /// adds Init.
        /// </summary>
        public void InitFunctionGenerator(Waveforms waveform, double frequency, int amplitude, int offset, int ratio)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x32, 1))
            {
                // Frequencies below 0.01 turn any waveform except Invalid into DC;
                // InitializeNewHardware sends Invalid with frequency 0.
                if (frequency < 0.01 && waveform != Waveforms.Invalid) waveform = Waveforms.DC;
                txd.AddByte((int)waveform);
                // Frequency goes out as an Int32 in thousandths: 50 Hz is sent as 50000 and 2.5 Hz
                // as 2500.
                txd.AddInt32((int)Math.Round(1000 * frequency));
                // Amplitude and offset are shifted right by two bits, an arithmetic shift that
                // keeps the sign: 16000 becomes 4000 and -16384 becomes -4096.
                txd.AddInt16(amplitude >> 2);
                txd.AddInt16(offset >> 2);
                txd.AddByte(ratio);
                if (!txd.Send(1000)) throw new CASSYException(SPB.FunctionGeneratorError);
                if (waveform == Waveforms.Invalid) FunctionGeneratorInitStatus = FunctionGeneratorInitStates.None;
                else FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.Init;
            }
        }
        /// <summary>
        /// Stops the generator, then streams the samples as difference codes in one buffer that
        /// ends with 0x20, and returns the Int16 at reply offset 1. Each difference from the
        /// previous sample picks the shortest code: outside -1024..1023, a 0x30 byte plus the
        /// absolute Int16; outside -64..63, a two-byte 11-bit difference; outside -4..3, a one-byte
        /// 7-bit difference; within -4..3, a 3-bit difference paired with the next small one.
        /// </summary>
        public int SendWaveformArray(short[] waveArray)
        {
            StopFunctionGenerator(false);
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x33, 3))
            {
                int difference;
                // The running value starts at 0, so the first sample is encoded as a difference
                // from 0.
                int value = 0;
                // Holds a pending small difference, already formatted as a one-byte 0x80 code, or
                // 0 when nothing is pending; bit 7 keeps it nonzero even for a difference of 0.
                int repetitions = 0;
                foreach (short newValue in waveArray)
                {
                    difference = newValue - value;
                    value = newValue;
                    // A difference outside -1024..1023 leaves the masked bits neither all clear
                    // nor all set, so it does not fit 11 signed bits and the absolute value is
                    // sent instead. Any pending small difference is flushed first, which keeps the
                    // samples in order.
                    if ((difference & ~0x3FF) != 0 && (difference & ~0x3FF) != ~0x3FF)
                    {
                        if (repetitions != 0) txd.AddByte(repetitions);
                        repetitions = 0;
                        txd.AddByte(0x30);
                        txd.AddInt16(value);
                    }
                    else if ((difference & ~0x3F) != 0 && (difference & ~0x3F) != ~0x3F)
                    {
                        // This difference lies within -1024..1023 but beyond -64..63, so it needs
                        // the two-byte form; for example 100 is sent as 0x3864.
                        if (repetitions != 0) txd.AddByte(repetitions);
                        repetitions = 0;
                        // bits 15-11: 00111
                        // bits 10-0 : difference
                        txd.AddInt16(0x3800 | (difference & 0x07FF));
                    }
                    else if ((difference & ~0x3) != 0 && (difference & ~0x3) != ~0x3)
                    {
                        // This difference lies within -64..63 but beyond -4..3 and takes one byte;
                        // for example -5 is sent as 0xFB.
                        if (repetitions != 0) txd.AddByte(repetitions);
                        repetitions = 0;
                        // bit 7: 1
                        // bits 6-0: difference
                        txd.AddByte(0x80 | (difference & 0x7F));
                    }
                    else if (repetitions != 0)
                    {
                        // bit 6: 1
                        // bits 5-3: repetitions
                        // bits 2-0: difference
                        txd.AddByte(0x40 | ((repetitions & 7) << 3) | (difference & 7));
                        // The byte just added holds the low three bits of the pending difference
                        // and the current one; for samples 0, 1 the differences 0 and 1 become
                        // 0x41. Clearing here means the next small difference starts a new pair.
                        repetitions = 0;
                    }
                    else repetitions = 0x80 | (difference & 0x7F);
                }
                // A small difference left unpaired at the end is sent alone in its 0x80 form, so
                // samples 0, 1, 3 produce 0x41, 0x82, 0x20. An empty array sends only the end
                // marker.
                if (repetitions != 0) txd.AddByte(repetitions);
                txd.AddByte(0x20); // end of array
                if (!txd.Send()) throw new CASSYException(SPB.FunctionGeneratorError);
                // Added to any flags already set, so an Init from an earlier InitFunctionGenerator
                // is kept.
                FunctionGeneratorInitStatus |= FunctionGeneratorInitStates.UserWaveform;
                return txd.GetInt16(1);
            }
        }
        public void StartFunctionGenerator(bool all)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x34, 1))
                if (!txd.Send(all)) throw new CASSYException(SPB.FunctionGeneratorError);
        }
        public void StopFunctionGenerator(bool all)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x35, 1))
                if (!txd.Send(all)) throw new CASSYException(SPB.FunctionGeneratorError);
        }
        /// <summary>
        /// Reads status and counter in one exchange: the status byte at offset 1 updates the cached
        /// field, and the Int16 counter at offset 2 is returned.
        /// </summary>
        private int GetFunctionGeneratorCounter()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x36, 4))
            {
                if (!rxd.Send()) throw new CASSYException(SPB.FunctionGeneratorError);
                functionGeneratorStatus = (FunctionGeneratorStates)rxd.GetByte(1);
                return rxd.GetInt16(2);
            }
        }
        /// <summary>
        /// Brightness is exchanged as a whole percentage. Getter and setter both send first byte 3;
        /// the getter sends -1 where the setter sends the value, and a reply of 46 comes back as
        /// 0.46.
        /// </summary>
        private double GetLcdBrightness()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(3);
                rxd.AddByte(-1);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidLcd);
                return rxd.GetByte(1) / 100.0;
            }
        }
        /// <param name="value">0.0 ... 1.0</param> 
        private void SetLcdBrightness(double value)
        {
            // Out-of-range values are clamped before scaling, so 1.5 sends 100 and -0.2 sends 0;
            // 0.456 rounds to 46.
            if (value < 0) value = 0;
            if (value > 1) value = 1;
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x07, 2))
            {
                txd.AddByte(3);
                txd.AddByte((int)Math.Round(100 * value));
                if (!txd.Send()) throw new CASSYException(SPB.InvalidLcd);
            }
        }
        /// <summary>
        /// Only the low five bits of the reply are kept, and SetExpertModes masks the same five
        /// bits on the way out.
        /// </summary>
        private ExpertModes GetExpertModes()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(6);
                rxd.AddByte(-1);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidExpertMode);
                return (ExpertModes)(rxd.GetByte(1) & 0x1F);
            }
        }
        private void SetExpertModes(ExpertModes value)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x07, 2))
            {
                txd.AddByte(6);
                txd.AddByte((int)value & 0x1F);
                if (!txd.Send()) throw new CASSYException(SPB.InvalidExpertMode);
            }
        }
        private bool GetExpertMode()
        {
            return (ExpertModes & ExpertModes.Expert) != 0;
        }
        private void SetExpertMode(bool value)
        {
            // Reads the current flags once, changes one bit and writes the whole set back.
            ExpertModes = value ? ExpertModes | ExpertModes.Expert : ExpertModes & ~ExpertModes.Expert;
        }
        private bool GetScreenshotMode()
        {
            return (ExpertModes & ExpertModes.Screenshot) != 0;
        }
        private void SetScreenshotMode(bool value)
        {
            ExpertModes = value ? ExpertModes | ExpertModes.Screenshot : ExpertModes & ~ExpertModes.Screenshot;
        }
        /// <summary>
        /// The three Disable flags are inverted: DiagramMode, CalculatorMode and ClockVisible are
        /// true while their flag bit is clear.
        /// </summary>
        private bool GetDiagramMode()
        {
            return (ExpertModes & ExpertModes.DiagramDisable) == 0;
        }
        private void SetDiagramMode(bool value)
        {
            ExpertModes = value ? ExpertModes & ~ExpertModes.DiagramDisable : ExpertModes | ExpertModes.DiagramDisable;
        }
        private bool GetCalculatorMode()
        {
            return (ExpertModes & ExpertModes.CalculatorDisable) == 0;
        }
        private void SetCalculatorMode(bool value)
        {
            ExpertModes = value ? ExpertModes & ~ExpertModes.CalculatorDisable : ExpertModes | ExpertModes.CalculatorDisable;
        }
        private bool GetClockVisible()
        {
            return (ExpertModes & ExpertModes.ClockDisable) == 0;
        }
        private void SetClockVisible(bool value)
        {
            ExpertModes = value ? ExpertModes & ~ExpertModes.ClockDisable : ExpertModes | ExpertModes.ClockDisable;
        }
        /// <summary>
        /// Reads bit 0 of the status byte that comes back for first byte 7; WiFiAssociated and
        /// WiFiConnected read bits 1 and 2 of the same byte.
        /// </summary>
        private bool GetWiFiAvailable()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(7);
                rxd.AddByte(-1);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidWiFiMode);
                return (rxd.GetByte(1) & 1) != 0;
            }
        }
        private bool GetWiFiAssociated()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(7);
                rxd.AddByte(-1);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidWiFiMode);
                return (rxd.GetByte(1) & 2) != 0;
            }
        }
        private bool GetWiFiConnected()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(7);
                rxd.AddByte(-1);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidWiFiMode);
                return (rxd.GetByte(1) & 4) != 0;
            }
        }
        /// <summary>
        /// The mode uses first byte 8 and keeps only the low two bits of the reply.
        /// </summary>
        private WiFiMode GetWiFiMode()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x07, 2))
            {
                rxd.AddByte(8);
                rxd.AddByte(-1);
                if (!rxd.Send()) throw new CASSYException(SPB.InvalidWiFiMode);
                return (WiFiMode)(rxd.GetByte(1) & 3);
            }
        }
        private void SetWiFiMode(WiFiMode value)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x07, 2))
            {
                txd.AddByte(8);
                txd.AddByte((int)value);
                if (!txd.Send()) throw new CASSYException(SPB.InvalidWiFiMode);
            }
        }
        /// <summary>
        /// Reads 16 reply bytes and turns each directly into one char, so the text is taken as one
        /// byte per character and any zero bytes stay in the string.
        /// </summary>
        private string GetFpgaVersion()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 6, 17))
            {
                rxd.AddInt16(-0x22);
                if (!rxd.Send(2000)) throw new CASSYException("Error getting FPGA version");
                StringBuilder text = new StringBuilder();
                for (int i = 1; i <= 16; i++)
                {
                    byte value = rxd.GetByte(i);
                    text.Append((char)value);
                }
                return text.ToString();
            }
        }
        /// <summary>
        /// Shared reader for numbered device values: the offset goes out as an Int16, and the
        /// answer is the Int32 at reply offset 1. The WiFi properties use offsets -24 to -32.
        /// </summary>
        private int GetInt(int offset)
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x06, 5))
            {
                rxd.AddInt16(offset);
                if (!rxd.Send()) throw new CASSYException(SPB.ErrorReadingValue);
                return rxd.GetInt32(1);
            }
        }
        private long GetLong(int offset)
        {
            // The value at offset supplies the low 32 bits and offset - 1 the high 32. The uint
            // cast stops a negative low half from sign-extending over the high half, and
            // MacAddress reads -27 for the low word and -28 for the high word.
            return ((uint)GetInt(offset)) | ((long)GetInt(offset - 1) << 32);
        }
        /// <summary>
        /// The raw value encodes a signed correction. With bit 15 set the correction is 512 minus
        /// the low nine bits, otherwise it is minus the low nine bits, and the result is 1 minus
        /// correction / 2^20. Raw 0x8100 gives 256 and about 0.999756; raw 0x0010 gives -16 and
        /// about 1.0000153.
        /// </summary>
        private double GetRtcCalibrationFrequency()
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x06, 5))
            {
                rxd.AddInt16(-0x12);
                if (!rxd.Send()) throw new CASSYException(SPB.ErrorReadingCalibrationFrequency);
                int value = rxd.GetInt32(1);
                if ((value & 0x8000) != 0)
                    value = 512 - (value & 0x1FF);
                else
                    value = -(value & 0x1FF);
                return 1 - value / Math.Pow(2, 20);
            }
        }
        /// <summary>
        /// Inverse of the getter: the correction (1 - value) * 2^20 is rounded and clamped to
        /// -511..512. A positive correction goes out as 0x8000 | (512 - correction) and any other
        /// as its negation, so a correction of 256 is written as 0x8100 and read back as 256.
        /// </summary>
        private void SetRtcCalibrationFrequency(double value)
        {
            using (CASSYBuffer rxd = new CASSYBuffer(this, 0x05, 1))
            {
                int newValue = (int)Math.Round((1 - value) * Math.Pow(2, 20));
                newValue = Math.Min(512, Math.Max(-511, newValue));
                rxd.AddInt16(-0x12);
                rxd.AddInt32(newValue > 0 ? 0x8000 | (512 - newValue) : -newValue);
                if (!rxd.Send(2000)) throw new CASSYException(SPB.ErrorWritingCalibrationFrequency);
            }
        }
        /// <summary>
        /// Reads a time value at offset and a date at offset - 1 through command 0x06 and builds a
        /// DateTime from them. If either read fails, it falls back to a single 0x0A exchange. Field
        /// values that DateTime rejects, in either path, give a fixed default instead of an
        /// exception.
        /// </summary>
        private DateTime GetDateTime(int offset)
        {
            try
            {
                int time;
                using (CASSYBuffer rxd = new CASSYBuffer(this, 0x06, 5))
                {
                    rxd.AddInt16(offset);
                    if (!rxd.Send()) throw new CASSYException(SPB.ErrorReadingTime);
                    // Only the low 27 bits are kept, which drops the bit 31 that SetDateTime sets
                    // for daylight saving time; the rest counts milliseconds since midnight.
                    time = rxd.GetInt32(1) & 0x7FFFFFF;
                }
                int date;
                using (CASSYBuffer rxd = new CASSYBuffer(this, 0x06, 5))
                {
                    rxd.AddInt16(offset - 1);
                    if (!rxd.Send()) throw new CASSYException(SPB.ErrorReadingTime);
                    // The date is packed as year * 10000 + month * 100 + day.
                    date = rxd.GetInt32(1);
                }
                try
                {
                    // A time of 49530250 ms splits into 13 h, 45 min, 30 s and 250 ms.
                    return new DateTime(
                      date / 10000, (date / 100) % 100, date % 100,
                      time / 3600000, (time / 60000) % 60, (time / 1000) % 60, time % 1000
                      );
                }
                catch (ArgumentOutOfRangeException)
                {
                    return new DateTime(2000, 1, 1);
                }
            }
            catch (CASSYException)
            {
                // The fallback reply holds hour, minute and second at offsets 1 to 3, day and
                // month at 4 and 5, and the Int16 year at 6; it carries no milliseconds. A failed
                // send here throws.
                using (CASSYBuffer rxd = new CASSYBuffer(this, 0x0A, 8))
                {
                    if (!rxd.Send()) throw new CASSYException(SPB.ErrorReadingTime);
                    try
                    {
                        return new DateTime(rxd.GetInt16(6), rxd.GetByte(5), rxd.GetByte(4), rxd.GetByte(1), rxd.GetByte(2), rxd.GetByte(3));
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return new DateTime(2000, 1, 1);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the date to offset - 1 before the time to offset, both through command 0x05. If
        /// either write fails, the whole value is sent again through command 0x0B, which has no
        /// milliseconds field.
        /// </summary>
        private void SetDateTime(int offset, DateTime value)
        {
            try
            {
                // Milliseconds since midnight: 13:45:30.250 gives ((13*60+45)*60+30)*1000+250 =
                // 49530250.
                int time = ((value.Hour * 60 + value.Minute) * 60 + value.Second) * 1000 + value.Millisecond;
                int date = (value.Year * 100 + value.Month) * 100 + value.Day;
                using (CASSYBuffer rxd = new CASSYBuffer(this, 0x05, 1))
                {
                    rxd.AddInt16(offset - 1);
                    rxd.AddInt32(date);
                    if (!rxd.Send()) throw new CASSYException(SPB.ErrorSettingTime);
                }
                using (CASSYBuffer rxd = new CASSYBuffer(this, 0x05, 1))
                {
                    rxd.AddInt16(offset);
                    // Bit 31 is set when DateTime.IsDaylightSavingTime reports daylight saving
                    // time for the value; GetDateTime masks it off again.
                    rxd.AddInt32(value.IsDaylightSavingTime() ? time | Int32.MinValue : time);
                    if (!rxd.Send()) throw new CASSYException(SPB.ErrorSettingTime);
                }
            }
            catch (CASSYException)
            {
                using (CASSYBuffer txd = new CASSYBuffer(this, 0x0B, 1))
                {
                    txd.AddByte(value.Hour);
                    txd.AddByte(value.Minute);
                    txd.AddByte(value.Second);
                    txd.AddByte(value.Day);
                    txd.AddByte(value.Month);
                    txd.AddInt16(value.Year);
                    if (!txd.Send()) throw new CASSYException(SPB.ErrorSettingTime);
                }
            }
        }
        /// <summary>
        /// Writes the signed offset to device value -0x17. The span has to fit an Int32 count of
        /// milliseconds, about ±24.8 days, and a negative span is sent as a negative count.
        /// </summary>
        public void Shift(TimeSpan offset)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x05, 1))
            {
                txd.AddInt16(-0x17);
                // The whole span of the offset is sent in milliseconds.
                txd.AddInt32((int)Math.Round(offset.TotalMilliseconds));
                if (!txd.Send()) throw new CASSYException(SPB.ErrorSettingTime);
            }
        }
        /// <summary>
        /// Writes a display text for side ab &amp; 1 (command 0x42 or 0x43) after the channel and
        /// over-range bytes. Spaces are removed before encoding, and the limit counts UTF-8 bytes
        /// rather than characters: a non-ASCII character takes two to four of the byte slots, and
        /// shorter text is padded with zeros.
        /// </summary>
        public void SetDisplay(int ab, int channel, bool overRange, string display)
        {
            using (CASSYBuffer txd = new CASSYBuffer(this, 0x42 + (ab & 1), 1))
            {
                txd.AddByte(channel);
                txd.AddByte(overRange ? 1 : 0);
                byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(display.Replace(" ", ""));
                for (int i = 0; i < 17; i++) // 1 channel number + 1 overrange flag + 16 characters + 0-termination
                    if (i < stringBytes.Length) txd.AddByte(stringBytes[i]);
                    else txd.AddByte(0);
                if (!txd.Send()) throw new CASSYException(SPB.DisplayNotReady, ab);
            }
        }
        #endregion
    }
}
