/*
 * Drives one measuring interface over a USB serial link, or, when it hangs off a neighbour,
 * through that neighbour's port. Each hardware request opens a CASSYBuffer with a command code,
 * fills in argument bytes, sends it, and reads the reply from byte 1 on. A failed send either
 * returns a fallback value or throws CASSYException. Cascaded devices share the first device's
 * port, open state and mutex through the leftCASSY chain. A 38-word cache of reserved user data is
 * used read-modify-write: it is read from flash or an I2C sensor box, patched with climate or
 * calibration values, and written back. Static helpers convert raw ADC counts to volts or amperes
 * and back, choosing the scale by the high byte of the range code.
 */
using WELVAVEX.Api.IOs;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Text;
using WELVAVEX.Api;
using WELVAVEX.Api.Properties;
using WELVAVEX.Components;
using Math = System.Math;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Base device type whose virtual members are overridden per hardware class. CASSYClassType is
    /// what GetCASSYType compares the device's reply against to decide whether the device is alive.
    /// </summary>
    public class CASSY : UsbSerial, IShowInvalidMark
    {
        /// <summary>
        /// Cache of the reserved user data block, filled by ReadReservedUserData(ab) and flushed by
        /// WriteReservedUserData(ab). Slots 0–3 and 4–7 hold climate values for channel A and
        /// channel B. From slot 8 on, each calibration type takes two slots, one per channel.
        /// </summary>
        readonly int[] reservedUserData = new int[38];
        /// <summary>
        /// Must match the length of reservedUserData. Both read and write loops run to this count.
        /// </summary>
        protected const int ReservedUserDataSize = 38;

        /// <summary>
        /// One-based position in a cascade, assigned in the constructor as the left neighbour's
        /// index plus the offset.
        /// </summary>
        int index;
        /// <summary>
        /// Created only by a device with no left neighbour. Cascaded devices keep this null and
        /// reach the shared mutex through the Mutex property.
        /// </summary>
        Mutex mutex;
        /// <summary>
        /// Neighbour whose port this device uses. When it is null, this device owns the port.
        /// </summary>
        CASSY leftCASSY;
        CASSYs cassys;
        /// <summary>
        /// Type reported by the last GetCASSYType call. A change triggers re-initialisation.
        /// </summary>
        CASSYTypes cassy;
        /// <summary>
        /// Cleared by Open and on alive changes, so the next GetCASSYType runs
        /// InitializeNewHardware again.
        /// </summary>
        bool initialized;
        bool vncSwitch;
        /// <summary>
        /// True while the device's type reply matches CASSYClassType. Set false when the port
        /// closes or a query fails.
        /// </summary>
        bool alive;
        bool i2cSensorBoxes;
        /// <summary>
        /// Raw box codes per channel (0 = A, 1 = B), where -1 means not yet read. sensorBoxes holds
        /// the decoded box numbers derived from them.
        /// </summary>
        readonly int[] sensorCodes;
        readonly int[] sensorBoxes;
        BoardTypes boardType = BoardTypes.Unknown;
        int boardVersion = -1;
        CASSYStates cassyStatus;
        FirmwareStates firmwareStatus;
        ReactionStates reactionStatus;

        /// <summary>
        /// Static, so every instance shares one mean time. A value set on one device is what all
        /// devices report.
        /// </summary>
        internal static double meanTime = 0.1;

        [Browsable(false), DefaultValue(null)]
        internal Mutex Mutex => leftCASSY == null ? mutex : leftCASSY.Mutex;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CASSYs CASSYs { get => cassys; internal set => cassys = value; }

        [Browsable(false)]
        internal CASSY FirstCASSY => leftCASSY == null ? this : leftCASSY.FirstCASSY;

        [Browsable(false)]
        public int Index { get => index; internal set => index = value; }

        [Browsable(false)]
        public override bool IsOpen => leftCASSY == null ? base.IsOpen : leftCASSY.IsOpen;

        /// <summary>opened and alive</summary>
        [Browsable(false)]
        public bool Valid => IsOpen && alive;

        [Browsable(false)]
        public virtual bool PowerGood => true;

        [Browsable(false)]
        public bool ShowInvalidMark => !Valid || !PowerGood || FirmwareStatus != FirmwareStates.Ok;

        [Browsable(false), DefaultValue(false)]
        public bool OverRange { get; set; }

        [Browsable(false), DefaultValue(false)]
        public bool UnderRange { get; set; }

        [Browsable(false), DefaultValue(false)]
        public bool UnderRange3 { get; set; }

        [Browsable(false), DefaultValue(false)]
        public bool OverRangeB { get; set; }

        [Browsable(false), DefaultValue(false)]
        public bool UnderRangeB { get; set; }

        [Browsable(false), DefaultValue(false)]
        public bool UnderRangeB3 { get; set; }

        [Browsable(false), DefaultValue(false)]
        public bool ButtonPressed { get; set; }

        [Browsable(false), DefaultValue(true)]
        public bool I2CSensorBoxes { get => i2cSensorBoxes; set => SetI2CSensorBoxes(value); }

        [Browsable(false)]
        public virtual bool HasGraphic => true;

        [Browsable(false)]
        public virtual bool IsCascadeable => false;

        [Browsable(false)]
        public virtual double MinIntervalTime => 0.1;

        [Browsable(false)]
        public virtual int MaxOscilloscopeCount => 0;

        [Browsable(false)]
        public virtual int MaxPretriggerCount => 0;

        [Browsable(false)]
        public virtual bool VariableMeanTime => false;

        [Browsable(false)]
        protected virtual int ReservedUserDataStart => 0x2000; // 8192

        [Browsable(false)]
        public virtual string Text => Resources.DeviceUnknown;

        [Browsable(false)]
        public CASSYTypes CASSYType => GetCASSYType();

        [Browsable(false)]
        public virtual CASSYTypes CASSYClassType => CASSYTypes.None;

        [Browsable(false)]
        public BoardTypes BoardType { get => boardType; internal set => boardType = value; }

        [Browsable(false)]
        public int BoardVersion { get => boardVersion; internal set => boardVersion = value; }

        [Browsable(false)]
        public virtual int HardwareVersion => GetHardwareVersion();

        [Browsable(false)]
        public virtual int FirmwareVersion => GetFirmwareVersion();

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FirmwareStates FirmwareStatus { get => firmwareStatus; set => SetFirmwareStatus(value); }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int SerialNumber { get => GetSerialNumber(); set => SetSerialNumber(value); }

        [Browsable(false)]
        public virtual int RomVersion => GetRomVersion();

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual HstgBits Hstg { get => GetHstg(); set => SetHstg(value); }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int DemoCounter { get => GetDemoCounter(); protected internal set => SetDemoCounter(value); }

        [Browsable(false)]
        public virtual int IncrementedDemoCounter => GetIncrementedDemoCounter();

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual double MeanTime { get => meanTime; set => SetMeanTime(value); }

        [Browsable(false)]
        public virtual CASSYStates CASSYStatus => cassyStatus;

        [Browsable(false)]
        public virtual ReactionStates ReactionStatus => reactionStatus;

        internal virtual Measurement DefaultMeasurement => Measurement.Normal;

        internal virtual double MeanFactor => 1;

        internal virtual double RmsFactor => 1;

        internal virtual int RangeTimeout => 100;

        public event EventHandler ConfigChanged;


        /// <summary>
        /// Stand-alone device: no container, no left neighbour, index offset 1.
        /// </summary>
        public CASSY(WELVAVEX.Api.Pids pid) : this(null, pid, null, 1) { }
        /// <summary>
        /// Cascaded device that shares leftCASSY's port and mutex and takes index leftCASSY.Index +
        /// indexOffset.
        /// </summary>
        public CASSY(CASSY leftCASSY, int indexOffset) : this(null, Pids.CASSY, leftCASSY, indexOffset) { }


        protected CASSY(IContainer container, Pids pid, CASSY leftCASSY, int indexOffset) : base(container)
        {
            // Serial settings for the base port are assigned before Pid and Connection. A cascaded
            // device sets them too, but its reads and writes go to the left neighbour.
            FullDuplex          = false;
            ResyncTimeout       = 100; 
            BaudRate            = 38400;
            DtrEnable           = true;
            RtsEnable           = false;
            Pid                 = pid;
            // Only the CASSY2 product id switches to 64-byte USB reports in both directions.
            if (Pid == Pids.CASSY2)
            {
                UsbInReportSize = UsbOutReportSize = 64;
            }
            Connection          = Connection.Usb;

            // Without a left neighbour this device owns the mutex. Otherwise it inherits the
            // neighbour's index as the base that indexOffset is added to.
            if (leftCASSY == null)
            {
                mutex = new Mutex();
            }
            else
            {
                this.leftCASSY = leftCASSY;
                index          = leftCASSY.index;
            }

            index               += indexOffset;
            // The device counts as alive and every box code is unknown until the first
            // GetCASSYType and sensor box queries run.
            alive               =  true;
            sensorCodes         =  new int[2];
            sensorBoxes         =  new int[2];
            i2cSensorBoxes      =  true;
            reactionStatus      =  ReactionStates.TimeValid;
        }


        /// <summary>
        /// Logs off first while the port is still open, then takes the owned mutex before closing
        /// it so no other thread holds it mid-transfer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (IsOpen)
                {
                    // LogOff runs only when the runtime type implements ILogOff. A CASSYException
                    // from a device that does not answer is ignored so disposal continues.
                    try { (this as ILogOff)?.LogOff(); }
                    catch (CASSYException) { }
                }

                if (mutex != null)
                {
                    try
                    {
                        // WaitOne blocks until any current holder releases.
                        // ObjectDisposedException is swallowed so disposing twice does not throw.
                        mutex.WaitOne();

                        mutex.Close();
                    }
                    catch (ObjectDisposedException) {}
                }
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Does nothing here. Device types that have inputs and outputs override it to add them.
        /// </summary>
        internal virtual void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY) 
        { }


        /// <summary>
        /// Appends this device's IOs at the end of cassyios.
        /// </summary>
        internal void InsertAllCASSYIO(CASSYIOs cassyios)
        {
            InsertAllCASSYIO(cassyios, null);
        }


        /// <summary>
        /// Wraps the GDI+ surface in a CASSYGraphics bound to this device and passes it to the
        /// virtual drawing overload.
        /// </summary>
        public void DrawGraphic(Graphics graphics, Font font, Size size) 
        {
            DrawGraphic(new CASSYGraphics(graphics, font, size, this));
        }


        /// <summary>
        /// Ignores the IO list by default and draws the device alone.
        /// </summary>
        internal virtual void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            DrawGraphic(g);
        }


        /// <summary>
        /// Draws the unknown-device picture, flagged when the link is Bluetooth.
        /// </summary>
        internal virtual void DrawGraphic(CASSYGraphics g) 
        {
            g.DrawUnknownDevice(Connection == Connection.Bluetooth);
        }


        /// <summary>
        /// Called from GetCASSYType after the type or status changes. Exceptions of type
        /// CASSYException thrown here are swallowed by the caller.
        /// </summary>
        protected virtual void InitializeNewHardware()
        {
            InvalidateSensorBoxes();
        }


        /// <summary>
        /// Sets both the raw code and the decoded box to -1 per channel. The next SetSensorBox then
        /// sees a change, and for I2C boxes the value at or below zero forces an I2C read.
        /// </summary>
        internal void InvalidateSensorBoxes()
        {
            for (int ab = 0; ab < sensorBoxes.Length; ab++)
            {
                sensorCodes[ab] = -1;
                sensorBoxes[ab] = -1;
            }
        }


        /// <summary>
        /// Clearing initialized makes the next GetCASSYType re-run InitializeNewHardware. A
        /// cascaded device never opens a port; it only reports whether its left neighbour is open.
        /// </summary>
        public override bool Open()
        {
            if (!IsOpen) initialized = vncSwitch = false;

            if (leftCASSY == null) return base.Open();

            return leftCASSY.IsOpen;
        }


        /// <summary>
        /// Forwards down the chain so only the first device writes to the physical port.
        /// </summary>
        protected override void Write(byte[] buffer, int offset, int length)
        {
            if (leftCASSY != null)
            {
                leftCASSY.Write(buffer, offset, length);
            }
            else
            {
                base.Write(buffer, offset, length);
            }
        }


        public override int Read(byte[] buffer, int offset, int maxLength)
        {
            // Reads are forwarded the same way as writes, so a reply is read from the shared port.
            return leftCASSY == null ? base.Read(buffer, offset, maxLength) : leftCASSY.Read(buffer, offset, maxLength);
        }


        /// <summary>
        /// Command 0 with no reply bytes. The device then gets 250 ms before the next command.
        /// </summary>
        public virtual void ResetCASSY()
        {
            using (CASSYBuffer b = new CASSYBuffer(this, 0, 0))
            {
                b.Send();
                Thread.Sleep(250);
            }
        }


        /// <summary>
        /// Sends command 13 with the watchdog mode byte. After switching it off the code waits 250
        /// ms before the long flash operations that follow in the callers.
        /// </summary>
        public virtual void SetWatchdog(Watchdog watchdog)
        {
            using (CASSYBuffer b = new CASSYBuffer(this, 13, 0))
            {
                b.AddByte((int)watchdog);
                b.Send();
                if (watchdog == Watchdog.Off) Thread.Sleep(250);
            }
        }


        /// <summary>
        /// Returns true only on a transition from not valid to valid. Losing the port marks the
        /// device dead once and fires ConfigChanged once.
        /// </summary>
        internal virtual bool UpdateValid()
        {
            if (!IsOpen)
            {
                if (alive)
                {
                    alive = false;
                    OnConfigChanged();
                }
                return false;
            }

            bool wasValid        = Valid;

            // Cascadeable, Bluetooth, LAN and mobile devices are re-queried on every call, as are
            // invalid ones. An already valid USB device of another kind is not polled.
            if (IsCascadeable || Connection == Connection.Bluetooth || Connection == Connection.Lan || 
                CASSYClassType == CASSYTypes.Mobile || CASSYClassType == CASSYTypes.Mobile2 || !wasValid)
            {
                GetCASSYType();
            }

            return !wasValid && Valid;
        }


        /// <summary>
        /// Asks the device for its type (command 1). It updates alive, cassyStatus and, on any
        /// change or error, re-initialises and raises ConfigChanged. If the send fails, response
        /// stays None.
        /// </summary>
        internal virtual CASSYTypes GetCASSYType()
        {
            CASSYTypes response         =  CASSYTypes.None;
            cassyStatus                 =  CASSYStates.Ok;

            using (CASSYBuffer buffer = new CASSYBuffer(this, 1, 3))
            {
                if (buffer.Send())
                {
                    // Byte 1 of the reply is the type code. Only the listed types are accepted as
                    // known; any other value below 128 becomes Unknown.
                    switch ((CASSYTypes)buffer.GetByte(1))
                    {
                        case CASSYTypes.Sensor:
                        case CASSYTypes.Power:
                        case CASSYTypes.Sensor2:
                        case CASSYTypes.Profi:
                        case CASSYTypes.Display:
                        case CASSYTypes.Mobile:
                        case CASSYTypes.MicroVoltage:
                        case CASSYTypes.MicroCurrent:
                        case CASSYTypes.MicroTemperature:
                        case CASSYTypes.MicroPH:
                        case CASSYTypes.Mobile2:
                        case CASSYTypes.Pocket2:
                        case CASSYTypes.PocketBattery:
                        case CASSYTypes.Jwm:
                        case CASSYTypes.UmiP:
                        case CASSYTypes.UmiC:
                        case CASSYTypes.UmiB:
                        case CASSYTypes.PowerAnalyser:
                        case CASSYTypes.ConverterController:
                        case CASSYTypes.MachineTest:
                        case CASSYTypes.XRay:
                        case CASSYTypes.XRay2:
                            response = (CASSYTypes)buffer.GetByte(1);
                            break;
                        default:
                            if (buffer.GetByte(1) >= 128)
                            {
                                // Codes of 128 and above are error states, stored as 256 minus the
                                // byte. For example, 255 gives state 1 and 250 gives state 6,
                                // while response stays None.
                                cassyStatus = (CASSYStates)(256 - buffer.GetByte(1));
                            }
                            else
                            {
                                response = CASSYTypes.Unknown;
                            }
                            break;
                    }

                    // Alive means the reported type equals this class's expected type. Any flip in
                    // alive also forces re-initialisation below.
                    if (alive != (response == CASSYClassType))
                    {
                        alive = response == CASSYClassType;
                        initialized = false;
                    }
                }
                else if (alive)
                {
                    alive = false;
                    OnConfigChanged();
                }

                // Re-initialises when not yet initialised, when the type changed, or when an error
                // state was reported. Because the check repeats while the error lasts, an error
                // state re-runs this block on every call.
                if (!initialized || response != cassy || cassyStatus != CASSYStates.Ok)
                {
                    initialized = true;
                    cassy = response;
                    // The firmware status is reset to Ok before InitializeNewHardware, so a
                    // subclass may set it again during initialisation.
                    firmwareStatus = FirmwareStates.Ok;

                    try
                    {
                        InitializeNewHardware();
                    }
                    catch (CASSYException) { }

                    OnConfigChanged();
                }
                return response;
            }
        }


        protected internal void OnConfigChanged()
        {
            // Passes null rather than EventArgs.Empty, so handlers must not rely on the args.
            ConfigChanged?.Invoke(this, null);
        }


        int GetHardwareVersion()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 1, 3))
            {
                // Byte 2 of the same type reply (command 1) carries the hardware version. A failed
                // send returns -1.
                return buffer.Send() ? buffer.GetByte(2) : -1;
            }
        }


        int GetFirmwareVersion() 
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 2, 3))
            {
                return buffer.Send() ? buffer.GetInt16(1) : -1;
            }
        }


        void SetFirmwareStatus(FirmwareStates value)
        {
            if (firmwareStatus != value)
            {
                firmwareStatus = value;
                OnConfigChanged();
            }
        }


        /// <summary>
        /// Erases user data at addr with command 4. The address is sent as addr × 4 in 16 bits, for
        /// example 0x2000 becomes 0x8000. Erasing gets 4 s before failure throws.
        /// </summary>
        protected virtual void EraseUserData(int addr)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 4, 1))
            {
                buffer.AddInt16(addr << 2);
                if (!buffer.Send(4000)) throw new CASSYException(Resources.ErrorErasingUserData);
            }
        }


        /// <summary>
        /// Writes one 32-bit word at addr using command 5 and the same address × 4 encoding. The
        /// timeout is 2 s.
        /// </summary>
        protected virtual void SetUserData(int addr, int data)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 5, 1))
            {
                buffer.AddInt16(addr << 2);
                buffer.AddInt32(data);
                if (!buffer.Send(2000)) throw new CASSYException(Resources.ErrorFlashingUserData);
            }
        }


        /// <summary>
        /// Reads one 32-bit word using command 6. The reply is 5 bytes with the value at offset 1.
        /// A failed read throws rather than returning a marker value.
        /// </summary>
        public virtual int GetUserData(int addr)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(addr << 2);
                if (!buffer.Send(2000)) throw new CASSYException(Resources.ErrorReadingUserData);
                return buffer.GetInt32(1);
            }
        }


        /// <summary>
        /// Maps a channel's I2C address into the user data space: 0x3000, plus 0x200 for channel B,
        /// plus addr. For example, ab = 1 and addr = 0x101 give 0x3301. Only the low bit of ab is
        /// used.
        /// </summary>
        public void SetI2CData(int ab, int addr, int data)
        {
            SetUserData(0x3000 + ((ab & 1) << 9) + addr, data);
        }


        public int GetI2CData(int ab, int addr)
        {
            return GetUserData(0x3000 + ((ab & 1) << 9) + addr);
        }


        /// <summary>
        /// Uses the user data read command with the fixed argument 65535 instead of a shifted
        /// address.
        /// </summary>
        int GetSerialNumber()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(65535);
                if (!buffer.Send()) throw new CASSYException(Resources.ErrorReadingSerialNumber);
                return buffer.GetInt32(1);
            }
        }


        /// <summary>
        /// The flash write goes through command 5 at argument 65535. The watchdog is off during the
        /// write and is switched back on even when the write throws.
        /// </summary>
        void SetSerialNumber(int value)
        {
            SetWatchdog(Watchdog.Off);

            try
            {
                using (CASSYBuffer buffer = new CASSYBuffer(this, 5, 1))
                {
                    buffer.AddInt16(65535);
                    buffer.AddInt32(value);
                    if (!buffer.Send(2000)) throw new CASSYException(Resources.ErrorWritingSerialNumber);
                }
            }
            finally
            {
                SetWatchdog(Watchdog.On);
            }
        }


        int GetRomVersion()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 6, 5))
            {
                buffer.AddInt16(0xFFFE); // 65534 = -2
                if (!buffer.Send()) throw new CASSYException(Resources.ErrorReadingROMVersion);
                return buffer.GetInt32(1);
            }
        }


        HstgBits GetHstg()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 8, 2))
            {
                if (!buffer.Send()) throw new CASSYException(Resources.ErrorReadingHSTG);
                return (HstgBits)buffer.GetByte(1);
            }
        }


        void SetHstg(HstgBits hstg)
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 9, 1))
            {
                buffer.AddByte((int)hstg);
                if (!buffer.Send()) throw new CASSYException(Resources.ErrorWritingHSTG);
            }
        }


        int GetDemoCounter()
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 14, 2))
            {
                // Argument 0 reads the counter without changing it. GetIncrementedDemoCounter
                // sends 1 instead.
                buffer.AddByte(0);
                if (!buffer.Send()) throw new CASSYException(Resources.DemoCounterError);
                return buffer.GetByte(1);
            }
        }


        int GetIncrementedDemoCounter()
        {
            // The watchdog is turned off around this command, as for other writes that change
            // stored values.
            SetWatchdog(Watchdog.Off);

            try
            {
                using (CASSYBuffer buffer = new CASSYBuffer(this, 14, 2))
                {
                    buffer.AddByte(1);
                    if (!buffer.Send()) throw new CASSYException(Resources.DemoCounterError);
                    return buffer.GetByte(1);
                }
            }
            finally
            {
                SetWatchdog(Watchdog.On);
            }
        }


        void SetDemoCounter(int value) 
        {
            SetWatchdog(Watchdog.Off);
            
            try
            {
                using (CASSYBuffer buffer = new CASSYBuffer(this, 15, 1))
                {
                    // The fixed byte 67 precedes the new counter value in the command 15 payload,
                    // and the write gets 4 s.
                    buffer.AddByte(67);
                    buffer.AddByte(value);
                    if (!buffer.Send(4000)) throw new CASSYException(Resources.DemoCounterError);
                }
            }
            finally
            {
                SetWatchdog(Watchdog.On);
            }
        }


        /// <summary>
        /// Stores the time in the shared static field, then sends it as milliseconds with command
        /// 47. For example, 0.1 s is sent as 100.
        /// </summary>
        void SetMeanTime(double value)
        {
            if (value >= 0.001)
            {
                meanTime = value;
                using (CASSYBuffer buffer = new CASSYBuffer(this, 47, 1))
                {
                    buffer.AddInt16((int)Math.Round(1000 * meanTime));
                    buffer.Send(IsCascadeable);
                }
            }
        }


        /// <summary>
        /// Queries the box code with command 16 for channel A or 17 for channel B. A failed send
        /// yields 255, meaning no box. The code is then decoded and cached by SetSensorBox.
        /// </summary>
        public virtual int GetSensorBox(int ab) 
        {
            int box = 255;
            using (CASSYBuffer buffer = new CASSYBuffer(this, 16 + (ab & 1), 2))
            {
                if (buffer.Send()) box = buffer.GetByte(1);
            }
            return SetSensorBox(ab & 1, box);
        }


        /// <summary>
        /// Codes whose bits 1–6 equal 0x3C count as I2C boxes, which covers 0x3C, 0x3D, 0xBC and
        /// 0xBD. Channels at or above 2 are always false.
        /// </summary>
        public bool IsI2CSensorBox(int ab) 
        { 
            return ab < 2 && (sensorCodes[ab] & 0x7E) == 0x3C; 
        }


        /// <summary>
        /// Decodes a raw box code into a box number, cached per channel, and raises ConfigChanged
        /// when the cached number changes. Code 255 decodes to 0. An I2C box may replace the
        /// decoded value with one read from the box itself.
        /// </summary>
        protected internal int SetSensorBox(int ab, int sensorCode)
        {
            int sensor = 0;
            if (sensorCode < 255)
            {
                // The low six bits are added to 524030. If bit 7 or bit 6 is set, the result is
                // scaled by ten and bit 7 adds 1 while bit 6 adds 2. For example, 0x3C gives
                // 524090 and 0xBC gives 5240901.
                sensor = 524030 + (sensorCode & 0x3F);
                if ((sensorCode & 0xC0) > 0) sensor = 10 * sensor + ((sensorCode & 0x80) >> 7) + ((sensorCode & 0x40) >> 5);
            }
            // The raw code is stored before the I2C test because IsI2CSensorBox reads it from
            // sensorCodes.
            sensorCodes[ab] = sensorCode;

            if (sensorBoxes[ab] != sensor)
            {
                // For an I2C box the decoded number is only a placeholder. The real number comes
                // from I2C address 0x400 when bit 7 is set, or from 0x100 otherwise.
                if (I2CSensorBoxes && IsI2CSensorBox(ab))
                {
                    // The I2C read happens only while nothing is cached (-1 after
                    // InvalidateSensorBoxes, or 0 after SetI2CSensorBoxes). Once a positive number
                    // is cached, it is returned without asking again.
                    if (sensorBoxes[ab] <= 0)
                    {
                        try
                        {
                            int boardAddr = ((sensorCode & 128) > 0) ? 0x400 : 0x100;
                            int code      = GetI2CData(ab, boardAddr);
                            if (code > 0)
                            {
                                // A positive code with bit 30 set is treated as no box (0).
                                // Otherwise the I2C code itself becomes the box number.
                                sensor = (code & 0x40000000) == 0 ? code : 0;
                            }
                            else
                            {
                                // A non-positive I2C reply or a failed read returns the
                                // placeholder without caching it, so the next call tries the I2C
                                // read again.
                                return sensor;
                            }
                        }
                        catch (CASSYException)
                        {
                            return sensor;
                        }
                    }
                    else
                    {
                        return sensorBoxes[ab];
                    }
                }

                if (sensorBoxes[ab] != sensor)
                {
                    sensorBoxes[ab] = sensor;
                    OnConfigChanged();
                }
            }
            return sensor;
        }

        /// <summary>
        /// Returns the cached decoded number without any device traffic. It can be -1 before the
        /// first query.
        /// </summary>
        protected int GetLastSensorBox(int ab)
        {
            return sensorBoxes[ab];
        }

        /// <summary>
        /// On a change every cached box number is set to 0, which lets the next SetSensorBox call
        /// re-read I2C boxes.
        /// </summary>
        private void SetI2CSensorBoxes(bool value)
        {
            if (i2cSensorBoxes != value)
            {
                i2cSensorBoxes = value;

                for (int i = 0; i < sensorBoxes.Length; i++)
                {
                    sensorBoxes[i] = 0;
                }
            }
        }


        /// <summary>
        /// Range codes whose high byte matches PowerAnalyserInputA use the full 16-bit range (32767
        /// counts). All other ranges use 0x800 (2048).
        /// </summary>
        public static int GetADMax(CASSYRanges range)
        {
            return (range & (CASSYRanges)0xFF00) == CASSYRanges.PowerAnalyserInputA ? Int16.MaxValue : 0x800;
        }


        /// <summary>
        /// Converts raw counts to a physical value. The high byte picks the hardware family and the
        /// full range code picks the scale. Most families map 2000 counts to the range's full
        /// scale. Unknown ranges, and the Jwm combinations listed with break, return the counts
        /// unscaled.
        /// </summary>
        public static double ADToVA(double ad, CASSYRanges range)
        {
            int upper = ((int)range) & 0xFF00;
            switch (upper)
            {
                // voltage and current
                case 0x0000:
                    switch (range)
                    {
                        // This range scales by 610 instead of its nominal value, so 2000 counts
                        // give 610.
                        case CASSYRanges.U250V:   return ad / 2000 * 610; // special range
                        case CASSYRanges.U100V:   return ad / 2000 * 100;
                        case CASSYRanges.U30V:    return ad / 2000 * 30;
                        case CASSYRanges.U10V:
                        case CASSYRanges.U10VB:   return ad / 2000 * 10;
                        case CASSYRanges.U3V:
                        case CASSYRanges.U3VB:    return ad / 2000 * 3;
                        case CASSYRanges.U1V:     return ad / 2000 * 1;
                        case CASSYRanges.U0V3:    return ad / 2000 * 0.3;
                        case CASSYRanges.U0V1:    return ad / 2000 * 0.1;
                        case CASSYRanges.I3A:     return ad / 2000 * 3;
                        case CASSYRanges.I1A:     return ad / 2000 * 1;
                        case CASSYRanges.I0A3:    return ad / 2000 * 0.3;
                        case CASSYRanges.I0A1:    return ad / 2000 * 0.1;
                        case CASSYRanges.I0A03:   return ad / 2000 * 0.03;
                    }
                    break;

                // This family returns counts divided by 2000 whatever the low byte is, so 1000
                // counts give 0.5.
                case 0x0100: return ad / 2000;

                // Jwm
                case 0x0200:
                    // The full code is matched here, flags included. The listed flag combinations
                    // fall through to break and return ad unscaled. A plain Jwm250V or Jwm250VM
                    // maps 2000 counts to 500.
                    switch (range)
                    {
                        // voltage
                        case CASSYRanges.SD2 | CASSYRanges.Jwm250V: // special ranges
                        case CASSYRanges.SD0 | CASSYRanges.SD1 | CASSYRanges.SD2 | CASSYRanges.Jwm250V:
                        case CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD1 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.SD1 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD1 | CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.SD1 | CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD2 | CASSYRanges.Jwm250V| CASSYRanges.PowerAnalyserOffset: break;
                        case CASSYRanges.Jwm250V:
                        case CASSYRanges.Jwm250VM: return ad / 2000 * 500;
                        case CASSYRanges.Jwm50V: return ad / 2000 * 50;
                        case CASSYRanges.Jwm5V: return ad / 2000 * 5;
                        case CASSYRanges.Jwm0V5: return ad / 2000 * 0.5;
                        case CASSYRanges.Jwm0V05: return ad / 2000 * 0.05;
                        case CASSYRanges.Jwm0V005: return ad / 2000 * 0.005;
                        // current
                        case CASSYRanges.Jwm10A: return ad / 2000 * 20;
                        case CASSYRanges.Jwm2A: return ad / 2000 * 2;
                        case CASSYRanges.Jwm0A2: return ad / 2000 * 0.2;
                        case CASSYRanges.Jwm0A02: return ad / 2000 * 0.02;
                        case CASSYRanges.Jwm0A002: return ad / 2000 * 0.002;
                        case CASSYRanges.Jwm0A0002: return ad / 2000 * 0.0002;
                    }
                    break;

                // 3V3 & TypeK & 1V65 & Ntc
                case 0x0400:
                    // The low three bits are masked off, so any value of them selects the same
                    // scale.
                    switch (range & ~(CASSYRanges)0x07)
                    {
                        case CASSYRanges.MiniDin3V3:               
                        case CASSYRanges.MiniDin3V3Scl0:
                        // These inputs are offset by 0x800 and span 4095 counts over 3.3. For
                        // example, 0 counts gives 2048/4095 × 3.3 ≈ 1.650.
                        case CASSYRanges.MiniDin3V3Pca9536:          return (ad + 0x800) / 4095.0 * 3.3;

                        case CASSYRanges.MiniDin1V65:             
                        case CASSYRanges.MiniDin1V65Scl0:
                        case CASSYRanges.MiniDin1V65Pca9536:
                        case CASSYRanges.MiniDin1V65Pca9536SD1Offset:
                        // No offset here, so 4095 counts give 3.3 and 0 counts give 0.
                        case CASSYRanges.MiniDin1V65Pca9536SD3Offset: return ad / 4095.0 * 3.3;

                        case CASSYRanges.Box3V:                      return ad / 2000 * 3;
                        // Full scale 2.5 divided by 1.024, so 2000 counts give about 2.441.
                        case CASSYRanges.Box2V5:                     return ad / 2000 * 2.5 / 1.024;
                        case CASSYRanges.Box1V:
                        case CASSYRanges.TypeK1V:
                        case CASSYRanges.Ntc:                        return ad / 2000 * 1;
                        case CASSYRanges.Box0V3:                     return ad / 2000 * 0.3;
                        case CASSYRanges.Box0V1:
                        case CASSYRanges.TypeK0V1:                   return ad / 2000 * 0.1;
                        case CASSYRanges.Box0V03:                    return ad / 2000 * 0.03;
                        case CASSYRanges.Box0V01:                    return ad / 2000 * 0.01;
                        case CASSYRanges.Box0V003:                   return ad / 2000 * 0.003;
                    }
                    break;

                // PowerAnalyser
                case 0x0800:
                    // The input, offset, correction and validation flags are masked out before matching,
                    // so they do not change the scale. Full scale is 32000 counts; for example,
                    // 16000 on PowerAnalyser100V gives 50 V.
                    switch (range & ~(CASSYRanges.PowerAnalyserInputMask | CASSYRanges.PowerAnalyserDisableOffsetCorrection | CASSYRanges.PowerAnalyserOffset | CASSYRanges.PowerAnalyserOffset2 |  CASSYRanges.PowerAnalyserDisableSessionValidation))
                    {
                        case CASSYRanges.PowerAnalyser1000V: return ad / 32000 * 1000;
                        case CASSYRanges.PowerAnalyser100V: return ad / 32000 * 100;
                        case CASSYRanges.PowerAnalyser25A: return ad / 32000 * 25;
                        case CASSYRanges.PowerAnalyserInputA: return ad / 32000 * 2.5;
                        case CASSYRanges.PowerAnalyserDac10V: return ad / 32000 * 10;
                    }
                    break;

                // SPI intern/extern/DAC-C
                case 0x0900:
                    // Unsigned range test: codes from SpiIntern to SpiExternDacC inclusive pass.
                    // Codes below SpiIntern wrap to a large unsigned value and fail. Passing codes
                    // use the offset 3.3 scale of the MiniDin3V3 inputs.
                    if ((uint)((int)range - (int)CASSYRanges.SpiIntern) <= (uint)(CASSYRanges.SpiExternDacC - CASSYRanges.SpiIntern))
                    {
                        return (ad + 0x800) / 4095.0 * 3.3;
                    }
                    break;
            }
            return ad;
        }


        /// <summary>
        /// Inverse of ADToVA: converts a physical value to rounded counts for the same range codes.
        /// Unmatched ranges return the value rounded as is. Math.Round uses banker's rounding, so
        /// exact halves go to the even integer.
        /// </summary>
        public static int VAToDA(double value, CASSYRanges range)
        {
            int upper = ((int)range) & 0xFF00;
            switch (upper)
            {
                // voltage and current
                case 0x0000:
                    switch (range)
                    {
                        // Divides by 610 to mirror the special 250 V scale in ADToVA. For example,
                        // 305 gives 1000 counts.
                        case CASSYRanges.U250V:   return (int)Math.Round(value * 2000 / 610); // special range
                        case CASSYRanges.U100V:   return (int)Math.Round(value * 2000 / 100);
                        case CASSYRanges.U30V:    return (int)Math.Round(value * 2000 / 30);
                        case CASSYRanges.U10V:
                        case CASSYRanges.U10VB:   return (int)Math.Round(value * 2000 / 10);
                        case CASSYRanges.U3V:
                        case CASSYRanges.U3VB:    return (int)Math.Round(value * 2000 / 3);
                        case CASSYRanges.U1V:     return (int)Math.Round(value * 2000 / 1);
                        case CASSYRanges.U0V3:    return (int)Math.Round(value * 2000 / 0.3);
                        case CASSYRanges.U0V1:    return (int)Math.Round(value * 2000 / 0.1);
                        case CASSYRanges.I3A:     return (int)Math.Round(value * 2000 / 3);
                        case CASSYRanges.I1A:     return (int)Math.Round(value * 2000 / 1);
                        case CASSYRanges.I0A3:    return (int)Math.Round(value * 2000 / 0.3);
                        case CASSYRanges.I0A1:    return (int)Math.Round(value * 2000 / 0.1);
                        case CASSYRanges.I0A03:   return (int)Math.Round(value * 2000 / 0.03);
                    }
                    break;

                // Multiplies by 2000 for every code of this family, the inverse of ad / 2000.
                case 0x0100: return (int)Math.Round(value * 2000);

                // Jwm
                case 0x0200:
                    switch (range)
                    {
                        // voltage
                        case CASSYRanges.SD2 | CASSYRanges.Jwm250V: // special ranges
                        case CASSYRanges.SD0 | CASSYRanges.SD1 | CASSYRanges.SD2 | CASSYRanges.Jwm250V:
                        case CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD1 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.SD1 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD1 | CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        case CASSYRanges.SD0 | CASSYRanges.SD1 | CASSYRanges.SD2 | CASSYRanges.Jwm250V | CASSYRanges.PowerAnalyserDisableOffsetCorrection:
                        // These flag combinations break out and return the value only rounded,
                        // matching the unscaled path in ADToVA.
                        case CASSYRanges.SD2 | CASSYRanges.Jwm250V| CASSYRanges.PowerAnalyserOffset: break;
                        case CASSYRanges.Jwm250V:
                        case CASSYRanges.Jwm250VM: return (int)Math.Round(value * 2000 / 500);
                        case CASSYRanges.Jwm50V: return (int)Math.Round(value * 2000 / 50);
                        case CASSYRanges.Jwm5V: return (int)Math.Round(value * 2000 / 5);
                        case CASSYRanges.Jwm0V5: return (int)Math.Round(value * 2000 / 0.5);
                        case CASSYRanges.Jwm0V05: return (int)Math.Round(value * 2000 / 0.05);
                        case CASSYRanges.Jwm0V005: return (int)Math.Round(value * 2000 / 0.005);
                        // current
                        case CASSYRanges.Jwm10A: return (int)Math.Round(value * 2000 / 20);
                        case CASSYRanges.Jwm2A: return (int)Math.Round(value * 2000 / 2);
                        case CASSYRanges.Jwm0A2: return (int)Math.Round(value * 2000 / 0.2);
                        case CASSYRanges.Jwm0A02: return (int)Math.Round(value * 2000 / 0.02);
                        case CASSYRanges.Jwm0A002: return (int)Math.Round(value * 2000 / 0.002);
                        case CASSYRanges.Jwm0A0002: return (int)Math.Round(value * 2000 / 0.0002);
                    }
                    break;

                // 3V3 & TypeK & 1V65 & Ntc
                case 0x0400:
                    switch (range & ~(CASSYRanges)0x07)
                    {
                        case CASSYRanges.MiniDin3V3:               
                        case CASSYRanges.MiniDin3V3Scl0:
                        // Removes the 0x800 offset after scaling. For example, 1.65 gives
                        // round(2047.5) = 2048, then 2048 − 0x800 = 0.
                        case CASSYRanges.MiniDin3V3Pca9536:          return (int)Math.Round(value * 4095 / 3.3) - 0x800;

                        case CASSYRanges.MiniDin1V65:             
                        case CASSYRanges.MiniDin1V65Scl0:
                        case CASSYRanges.MiniDin1V65Pca9536: 
                        case CASSYRanges.MiniDin1V65Pca9536SD1Offset:
                        case CASSYRanges.MiniDin1V65Pca9536SD3Offset: return (int)Math.Round(value * 4095 / 3.3);

                        case CASSYRanges.Box3V:                      return (int)Math.Round(value * 2000 / 3);
                        // Multiplying by 1.024 undoes the division in ADToVA, so 2.441 gives about
                        // 1999 counts.
                        case CASSYRanges.Box2V5:                     return (int)Math.Round(value * 2000 / 2.5 * 1.024);
                        case CASSYRanges.Box1V:
                        case CASSYRanges.TypeK1V:
                        case CASSYRanges.Ntc:                        return (int)Math.Round(value * 2000 / 1);
                        case CASSYRanges.Box0V3:                     return (int)Math.Round(value * 2000 / 0.3);
                        case CASSYRanges.Box0V1:
                        case CASSYRanges.TypeK0V1:                   return (int)Math.Round(value * 2000 / 0.1);
                        case CASSYRanges.Box0V03:                    return (int)Math.Round(value * 2000 / 0.03);
                        case CASSYRanges.Box0V01:                    return (int)Math.Round(value * 2000 / 0.01);
                        case CASSYRanges.Box0V003:                   return (int)Math.Round(value * 2000 / 0.003);
                    }
                    break;

                // PowerAnalyser
                case 0x0800:
                    // The same flags as in ADToVA are masked off, so the input and offset bits do
                    // not change the count for a given value.
                    switch (range & ~(CASSYRanges.PowerAnalyserInputMask | CASSYRanges.PowerAnalyserDisableOffsetCorrection | CASSYRanges.PowerAnalyserOffset | CASSYRanges.PowerAnalyserOffset2 |  CASSYRanges.PowerAnalyserDisableSessionValidation))
                    {
                        case CASSYRanges.PowerAnalyser1000V: return (int)Math.Round(value * 32000 / 1000);
                        case CASSYRanges.PowerAnalyser100V: return (int)Math.Round(value * 32000 / 100);
                        case CASSYRanges.PowerAnalyser25A: return (int)Math.Round(value * 32000 / 25);
                        case CASSYRanges.PowerAnalyserInputA: return (int)Math.Round(value * 32000 / 2.5);
                        case CASSYRanges.PowerAnalyserDac10V: return (int)Math.Round(value * 32000 / 10);
                    }
                    break;

                case 0x0900:
                    // Uses the same unsigned window as ADToVA. Inside it, the offset 3.3 scale is
                    // undone by subtracting 0x800.
                    if ((uint)((int)range - (int)CASSYRanges.SpiIntern) <= (uint)(CASSYRanges.SpiExternDacC - CASSYRanges.SpiIntern))
                    {
                        return (int)Math.Round(value * 4095 / 3.3) - 0x800;
                    }
                    break;
            }
            return (int)Math.Round(value);
        }


        /// <summary>
        /// Command 18 + (bit 0) + 40 × (bit 1) gives 18, 19, 98 or 99 for abxy 0–3. The range byte
        /// is sent, and the 16-bit reply at offset 1 is returned as raw counts.
        /// </summary>
        public virtual int GetAdc(int abxy, CASSYRanges range) 
        {
            using (CASSYBuffer buffer = new CASSYBuffer(this, 18 + (abxy & 1) + 40 * (abxy & 2), 3))
            {
                buffer.AddByte((int)range);
                if (!buffer.Send(RangeTimeout)) throw new CASSYException(Resources.InvalidInput, abxy);
                return buffer.GetInt16(1);
            }
        }


        /// <summary>
        /// Reads raw counts and scales them with ADToVA using the same range.
        /// </summary>
        public double GetInput(int ab, CASSYRanges range) 
        {
            return ADToVA(GetAdc(ab, range), range);
        }


        /// <summary>
        /// Command 20 or 21 with 0x10 for normal mode and 0x90 otherwise. Byte 1 becomes
        /// ReactionStatus, and the 32-bit count at offset 2 is divided by 4,000,000, so 2,000,000
        /// gives 0.5.
        /// </summary>
        public virtual double GetReactionInput(int ab, bool normal)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 6))
            {
                receive.AddByte(normal ? 0x10 : 0x90);
                if (!receive.Send()) throw new CASSYException(Resources.InvalidInput, ab);
                reactionStatus = (ReactionStates)receive.GetByte(1);
                return receive.GetUInt32(2) / 4000000.0;
            }
        }


        /// <summary>
        /// The 32-bit count is divided by 4,000,000 and the result f is turned into 60 / f. For
        /// example, f = 0.5 gives 120. A zero count returns 0 instead of dividing by zero.
        /// </summary>
        public virtual double GetPulseInput(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 5))
            {
                receive.AddByte(0x11);
                if (!receive.Send()) throw new CASSYException(Resources.InvalidInput, ab);
                double f = receive.GetUInt32(1) / 4000000.0;
                return f == 0 ? 0 : 60 / f;
            }
        }


        /// <summary>
        /// Subcommand 0x1B returns humidity at offset 1 and temperature at offset 3, each in
        /// hundredths. For example, 4523 gives 45.23. The value −10000 marks an invalid reading and
        /// throws.
        /// </summary>
        public virtual double GetClimateHumidity(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 5))
            {
                receive.AddByte(0x1B);
                if (!receive.Send() || receive.GetInt16(1) == -0x2710) throw new CASSYException(Resources.InvalidInput, ab);
                return receive.GetInt16(1) / 100.0;
            }
        }


        /// <summary>
        /// Same 0x1B reply as the humidity read, but taken from offset 3.
        /// </summary>
        public virtual double GetClimateTemperature(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 5))
            {
                receive.AddByte(0x1B);
                if (!receive.Send() || receive.GetInt16(3) == -0x2710) throw new CASSYException(Resources.InvalidInput, ab);
                return receive.GetInt16(3) / 100.0;
            }
        }


        /// <summary>
        /// Returns three signed 16-bit values from offsets 1, 3 and 5 as raw counts, without range
        /// scaling.
        /// </summary>
        public virtual TripleValues GetEcgInputs(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 7))
            {
                receive.AddByte(0x13);
                if (!receive.Send()) throw new CASSYException(Resources.InvalidInput, ab);
                return new TripleValues(receive.GetInt16(1), receive.GetInt16(3), receive.GetInt16(5));
            }
        }


        /// <summary>
        /// Chooses subcommand 12 when the range, low three bits ignored, is Box1V, and 0x4C
        /// otherwise. Three raw 16-bit axes are returned.
        /// </summary>
        public virtual TripleValues GetAccelerationInputs(int ab, CASSYRanges range)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 7))
            {
                receive.AddByte((range & ~(CASSYRanges)0x07) == CASSYRanges.Box1V ? 12 : 0x4C);
                if (!receive.Send()) throw new CASSYException(Resources.InvalidInput, ab);
                return new TripleValues(receive.GetInt16(1), receive.GetInt16(3), receive.GetInt16(5));
            }
        }


        /// <summary>
        /// Always uses subcommand 12 and allows 250 ms for the reply.
        /// </summary>
        public virtual TripleValues GetAccelerationInputs(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 7))
            {
                receive.AddByte(12);
                if (!receive.Send(250)) throw new CASSYException(Resources.InvalidInput, ab);
                return new TripleValues(receive.GetInt16(1), receive.GetInt16(3), receive.GetInt16(5));
            }
        }


        /// <summary>
        /// Packs a configuration byte as 0x80, plus data rate bits 0–2 shifted to bits 2–4, plus
        /// range bits 0–1. For example, rate 3 and range 1 give 0x8D.
        /// </summary>
        public virtual void InitAccelerationInputs(int ab, WELVAVEX.Api.IOs.Box5240424.DataRate dataRate, WELVAVEX.Api.IOs.Box5240424.DataRange range)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 1))
            {
                receive.AddByte(0x80 | (((int)dataRate & 7) << 2) | ((int)range & 3));
                if (!receive.Send(1000)) throw new CASSYException(Resources.InvalidInput, ab);
            }
        }


        /// <summary>
        /// Subcommand 0x61 asks for temperature and 0x60 for humidity. The raw unsigned 16-bit
        /// value is returned unscaled.
        /// </summary>
        public virtual int GetClimateHumidityOrTemperature(int ab, bool temp)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 3))
            {
                receive.AddByte(temp ? 0x61 : 0x60);
                if (!receive.Send(500)) throw new CASSYException(Resources.InvalidInput, ab);
                return receive.GetUInt16(1);
            }
        }


        /// <summary>
        /// Selects the range with subcommand 0x68 for high or 0x69 for low. GetClimateIlluminance
        /// then scales its raw reading without regard to this choice.
        /// </summary>
        public virtual void InitClimateIlluminance(int ab, bool highRange)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 1))
            {
                receive.AddByte(highRange ? 0x68 : 0x69);
                if (!receive.Send(250)) throw new CASSYException(Resources.InvalidInput, ab);
            }
        }


        public virtual double GetClimateIlluminance(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 5))
            {
                receive.AddByte(0x6A);
                if (!receive.Send(300)) throw new CASSYException(Resources.InvalidInput, ab);
                // Scales the unsigned 32-bit count by 0.045, so 1000 counts give 45.
                return 0.045 * receive.GetUInt32(1);
            }
        }


        public virtual void InitClimateIlluminance2(int ab, bool highRange)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 1))
            {
                receive.AddByte(highRange ? 0x6C : 0x6D);
                if (!receive.Send(300)) throw new CASSYException(Resources.InvalidInput, ab);
            }
        }


        /// <summary>
        /// Multiplies the 16-bit reading by 4 in the high range, so 500 counts give 2000, or 500 in
        /// the low range. Callers must pass the same highRange used in InitClimateIlluminance2.
        /// </summary>
        public virtual double GetClimateIlluminance2(int ab, bool highRange)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 3))
            {
                receive.AddByte(0x6E);
                if (!receive.Send(250)) throw new CASSYException(Resources.InvalidInput, ab);
                return (highRange ? 4 : 1) * receive.GetUInt16(1);
            }
        }


        public virtual void InitClimatePressure(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 1))
            {
                receive.AddByte(0x70);
                if (!receive.Send(250)) throw new CASSYException(Resources.InvalidInput, ab);
            }
        }


        /// <summary>
        /// Subcommand 0x72 for temperature or 0x71 for pressure, with the reply sized to match.
        /// Byte 1 equal to 255 means invalid. Temperature is in 1/256 steps and pressure uses the
        /// low 24 bits over 6400, so 6,400,000 gives 1000.
        /// </summary>
        public virtual double GetClimatePressureOrTemperature(int ab, bool temp)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), temp ? 3 : 5))
            {
                receive.AddByte(temp ? 0x72 : 0x71);
                if (!receive.Send(300)) throw new CASSYException(Resources.InvalidInput, ab);
                if (receive.GetByte(1) == 255) throw new CASSYException(Resources.InvalidInput, ab);
                return temp ? receive.GetInt16(1) / 256.0 : (receive.GetUInt32(1) & 0xFFFFFFu) / 6400.0;
            }
        }


        internal virtual void InitClimatePressure2(int ab)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), 1))
            {
                receive.AddByte(0x74);
                if (!receive.Send(250)) throw new CASSYException(Resources.InvalidInput, ab);
            }
        }


        /// <summary>
        /// Same pattern as the first pressure sensor with subcommands 0x76 and 0x75. Byte 1 equal
        /// to 0 or 255 is rejected. Temperature is 42.5 plus counts / 480, so 0 counts give 42.5,
        /// and pressure is the low 24 bits / 4096.
        /// </summary>
        internal virtual double GetClimatePressureOrTemperature2(int ab, bool temp)
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 20 + (ab & 1), temp ? 3 : 5))
            {
                receive.AddByte(temp ? 0x76 : 0x75);
                if (!receive.Send(300)) throw new CASSYException(Resources.InvalidInput, ab);
                if (receive.GetByte(1) == 0 || receive.GetByte(1) == 255) throw new CASSYException(Resources.InvalidInput, ab);
                return temp ? 42.5 + receive.GetInt16(1) / 480.0 : (receive.GetUInt32(1) & 0xFFFFFFu) / 4096.0;
            }
        }


        /// <summary>
        /// Command 22 or 23 (plus 80 for abxy bit 1) returns 11 bytes: min, max and mean as 16-bit
        /// values and a 32-bit sum of squares. Mean and RMS are normalised in counts first, then
        /// scaled like the other values.
        /// </summary>
        public virtual MinMaxMean GetMinMaxMeanInput(int abxy, CASSYRanges range) 
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 22 + (abxy & 1) + 40 * (abxy & 2), 3 * 2 + 5))
            {
                receive.AddByte((int)range);
                if (!receive.Send(RangeTimeout)) throw new CASSYException(Resources.InputNotReady, abxy);
                double min  = ADToVA(receive.GetInt16(1), range);
                double max  = ADToVA(receive.GetInt16(3), range);
                double mean = ADToVA(receive.GetInt16(5) / MeanFactor, range);
                // The square root is taken on counts before ADToVA, so for a linear range the RMS
                // scales the same way as min and max.
                double rms  = ADToVA(Math.Sqrt(receive.GetInt32(7) / RmsFactor), range);
                return new MinMaxMean(min, max, mean, rms);
            }
        }


        /// <summary>
        /// Command 24 or 104 sends both range bytes and returns three 32-bit sums for voltage,
        /// current and power. Each is divided by RmsFactor.
        /// </summary>
        public virtual RmsPower GetRmsPowerInput(int abxy, CASSYRanges rangeA, CASSYRanges rangeB) 
        {
            using (CASSYBuffer receive = new CASSYBuffer(this, 24 + 40 * (abxy & 2), 1 + 3 * 4))
            {
                receive.AddByte((int)rangeA);
                receive.AddByte((int)rangeB);
                if (!receive.Send(RangeTimeout)) throw new CASSYException(Resources.InputsNotReady);
                double u     = receive.GetInt32(1) / RmsFactor;
                double i     = receive.GetInt32(5) / RmsFactor;
                double p     = receive.GetInt32(9) / RmsFactor;
                // The sign is negative if either squared sum came back negative. Square roots are
                // then taken of the absolute values so a negative sum does not yield NaN.
                double sign  = u < 0 || i < 0 ? -1 : 1;
                double vrms  = ADToVA(Math.Sqrt(Math.Abs(u)), rangeA);
                double arms  = ADToVA(Math.Sqrt(Math.Abs(i)), rangeB);
                // The power sum is a product of voltage counts and current counts, so it is scaled
                // once by each range. For example, with U10V and I1A, 4,000,000 gives 4e6 / 2000 ×
                // 10 / 2000 × 1 = 10.
                double vwrms = ADToVA(ADToVA(p, rangeA), rangeB);
                return new RmsPower(vrms, arms, vwrms, sign);
            }
        }


        /// <summary>
        /// Command 45 or 46 carries a mode byte and a 16-bit data word. The device gets 200 ms to
        /// accept it.
        /// </summary>
        public virtual void SendSerialSensorData(int ab, SerialMode mode, int data)
        {
            using (CASSYBuffer apply = new CASSYBuffer(this, 45 + (ab & 1), 1))
            {
                apply.AddByte((int)mode);
                apply.AddInt16(data);
                if (!apply.Send(200)) throw new CASSYException(Resources.InputNotReady, ab);
            }
        }


        /// <summary>
        /// Command 7 with argument 0. Dispose calls this only for types implementing ILogOff.
        /// </summary>
        public virtual void LogOff() 
        {
            using (CASSYBuffer apply = new CASSYBuffer(this, 7, 1))
            {
                apply.AddByte(0);
                if (!apply.Send()) throw new CASSYException(Resources.InvalidLogOff);
            }
        }

        /// <summary>
        /// On a flash-backed box, slot address is read at ReservedUserDataStart + address. On an
        /// I2C box only slots 0–7 exist, and slot n maps to I2C address 0x101 + (n mod 4) on the
        /// channel's own block. Higher slots return -1, the same value an unset word reads as.
        /// </summary>
        private int ReadReservedUserData(int ab, int address, bool i2C)
        {
            if (!i2C)
            {
                return GetUserData(ReservedUserDataStart + address);
            }
            else if (address < 8)
            {
                return GetI2CData(ab, (address % 4) + 0x101);
            }
            else
            {
                return -1;
            }
        }


        protected void ReadReservedUserData(int ab)
        {
            // The box number returned by GetSensorBox selects the I2C storage path. This also
            // refreshes the cached box number as a side effect.
            var i2C = GetSensorBox(ab) == 5240572;
            for (var i = 0; i < ReservedUserDataSize; i++)
            {
                reservedUserData[i] = ReadReservedUserData(ab, i, i2C);
            }
        }


        protected void WriteReservedUserData(int ab)
        {
            try
            {
                // Only non-Umi devices switch the watchdog off, but the finally block switches it
                // on for every device.
                if (!(this is Umi))
                {
                    SetWatchdog(Watchdog.Off);
                }

                // The flash path erases the block at ReservedUserDataStart and then rewrites all
                // 38 slots. It must start from a full ReadReservedUserData, or unchanged slots
                // would be lost.
                if (GetSensorBox(ab) != 5240572)
                {
                    EraseUserData(ReservedUserDataStart);

                    for (var i = 0; i < ReservedUserDataSize; i++)
                    {
                        SetUserData(ReservedUserDataStart + i, reservedUserData[i]);
                    }
                }
                else
                {
                    // The I2C path writes control values to address 511 around the data, and the
                    // order of these writes is kept as it stands. Only the four slots for this
                    // channel, at 4 × (ab & 1), go to I2C addresses 0x101–0x104.
                    SetI2CData(ab, 511, 2);
                    SetI2CData(ab, 511, 6);
                    SetI2CData(ab, 511, 2);

                    for (int i = 0; i < 4; i++)
                    {
                        SetI2CData(ab, i + 0x101, reservedUserData[i + 4 * (ab & 1)]);
                    }

                    SetI2CData(ab, 511, 6);
                    SetI2CData(ab, 511, 146);
                    SetI2CData(ab, 511, 0);
                    GetI2CData(ab, 256); // closes I2CTransaction
                }
            }
            finally
            {
                SetWatchdog(Watchdog.On);
            }
        }


        public double[] GetClimateData(int ab)
        {
            // Reads the channel's four climate slots, 0–3 for A and 4–7 for B, straight from the
            // device without touching the cache.
            var i2c     = GetSensorBox(ab) == 5240572;
            var iValue0 = ReadReservedUserData(ab, 4 * (ab & 1), i2c);
            var iValue1 = ReadReservedUserData(ab, 1 + 4 * (ab & 1), i2c);
            var iValue2 = ReadReservedUserData(ab, 2 + 4 * (ab & 1), i2c);
            var iValue3 = ReadReservedUserData(ab, 3 + 4 * (ab & 1), i2c);

            // An unset slot reads -1 and is treated as 0, so an uncalibrated box yields zeros
            // rather than -0.0001.
            if (iValue0 == -1) { iValue0 = 0; }
            if (iValue1 == -1) { iValue1 = 0; }
            if (iValue2 == -1) { iValue2 = 0; }
            if (iValue3 == -1) { iValue3 = 0; }

            // The first two slots are stored in ten-thousandths and the last two in thousandths.
            // For example, 12345 gives 1.2345 and 2500 gives 2.5.
            return new double[] { iValue0 / 10000.0, iValue1 / 10000.0, iValue2 / 1000.0, iValue3 / 1000.0 };
        }


        /// <summary>
        /// Needs at least four values and otherwise does nothing. The whole block is re-read so the
        /// other slots survive the rewrite, then the four slots are stored with the inverse scaling
        /// (1.2345 becomes 12345).
        /// </summary>
        public void SetClimateData(int ab, double[] calValues)
        {
            if (calValues != null && calValues.Length >= 4)
            {
                ReadReservedUserData(ab);
                reservedUserData[4 * (ab & 1)]     = (int)Math.Round(10000 * calValues[0]);
                reservedUserData[1 + 4 * (ab & 1)] = (int)Math.Round(10000 * calValues[1]);
                reservedUserData[2 + 4 * (ab & 1)] = (int)Math.Round(1000  * calValues[2]);
                reservedUserData[3 + 4 * (ab & 1)] = (int)Math.Round(1000  * calValues[3]);
                WriteReservedUserData(ab);
            }
        }


        /// <summary>
        /// Reverses the four bytes from BitConverter and reinterprets them as a float, so the
        /// stored word is read with the opposite byte order to the machine's.
        /// </summary>
        private static double Int32ToIeee754(int i)
        {
            byte[] bytes = BitConverter.GetBytes(i); 
            byte one = bytes[3]; bytes[3] = bytes[0]; bytes[0] = one; 
            byte two = bytes[2]; bytes[2] = bytes[1]; bytes[1] = two; 
            return BitConverter.ToSingle(bytes, 0);
        }


        /// <summary>
        /// Mirror of Int32ToIeee754 for writing. Magnitudes at or below 1e-30 or at or above 1e30,
        /// including 0 and NaN, are stored as 0.
        /// </summary>
        private static int Ieee754ToInt32(double d)
        {
            if (Math.Abs(d) > 1e-30 && Math.Abs(d) < 1e30)
            {
                byte[] bytes = BitConverter.GetBytes((float)d);
                byte one = bytes[3]; bytes[3] = bytes[0]; bytes[0] = one;
                byte two = bytes[2]; bytes[2] = bytes[1]; bytes[1] = two;
                return BitConverter.ToInt32(bytes, 0);
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Slot 8 + 2 × cal + ab holds the value for this calibration type and channel. For
        /// example, cal 1 and ab 1 read slot 11 at 0x200B. A -1 slot or a failed read returns false
        /// and leaves value untouched. A found value is rounded to five decimals.
        /// </summary>
        internal bool GetCalibrationValue(int ab, CalibrationType cal, ref double value)
        {
            try
            {
                var readValue = GetUserData(ReservedUserDataStart + 8 + (2 * (int)cal) + ab);
                if (readValue != -1)
                {
                    value = Math.Round(Int32ToIeee754(readValue) * 100000) / 100000;
                    return true;
                }
            }
            catch (CASSYException) { }

            return false;
        }


        /// <summary>
        /// Writes -1 for a default factor (1.0, or 0.58 for LF2) so that GetCalibrationValue later
        /// reports it as unset. Other factors are stored as floats, and the whole block is
        /// rewritten.
        /// </summary>
        internal void SetCalibrationFaktor(int ab, CalibrationType cal, double factor)
        {
            if (cal != CalibrationType.None)
            {
                ReadReservedUserData(ab);
                if (factor == 1.0 && cal != CalibrationType.LF2 || factor == 0.58 && cal == CalibrationType.LF2)
                {
                    reservedUserData[8 + 2 * (int)cal + ab] = -1;
                }
                else
                {
                    reservedUserData[8 + 2 * (int)cal + ab] = Ieee754ToInt32(factor);
                }
                WriteReservedUserData(ab);
            }
        }


        /// <summary>
        /// An offset of 0 is stored as -1, meaning unset. Any other offset is stored as a float in
        /// the same slot layout as the factors.
        /// </summary>
        internal void SetCalibrationOffset(int ab, CalibrationType cal, double offset)
        {
            if (cal != CalibrationType.None)
            {
                ReadReservedUserData(ab);
                if (offset == 0.0)
                {
                    reservedUserData[8 + 2 * (int)cal + ab] = -1;
                }
                else
                {
                    reservedUserData[8 + 2 * (int)cal + ab] = Ieee754ToInt32(offset);
                }
                WriteReservedUserData(ab);
            }
        }
    }
}
