/*
 * XRay-CASSY device class whose properties each send a CASSYBuffer command to the device and
 * convert between 16-bit wire integers and scaled values: voltage times 10, current times 100, and
 * angles times Resolution. Data and Mode read the settings block through GetMemory(-1). GetMemory
 * with a non-negative index decodes a stored measurement slot and derives its angle. Setters and
 * reads throw CASSYException when Send fails. For display, InsertAllCASSYIO registers the device's
 * one IO at channel 0, and DrawGraphic paints that IO and then the device outline.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Specialized CASSY class for XRay-CASSY.
    /// </summary>
    public class XRay : CASSY, IFirmware
    {
        #region Public properties

        /// <summary>
        /// Text that describes the CASSY.
        /// </summary>
        [Browsable(false)]
        public override string Text { get { return Properties.Resources.DeviceXRay; } }

        /// <summary>
        /// Class type of the CASSY based on the firmware.
        /// </summary>
        [Browsable(false)]
        public override CASSYTypes CASSYClassType { get { return CASSYTypes.XRay; } }

        /// <summary>
        /// Shows that the CASSY devices can draw a graphic.
        /// </summary>
        [Browsable(false)]
        public override bool HasGraphic { get { return true; } }

        /// <summary>
        /// Get or sets properties for X-Ray device.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public XRayData Data
        {
            // Each read sends a command to the device, so repeated reads cost one round-trip each
            // and may return different values.
            get { return GetData(); }
            set { SetData(value); }
        }

        /// <summary>
        /// Get or sets functional mode of X-Ray device.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public XRayModes Mode
        {
            // Reading Mode fetches the whole settings block through GetMemory(-1), which also
            // queries Position and PhysPosition, and then keeps only the mode.
            get { return Data.Mode; }
            // Setting Mode sends only the mode word, with all other settings zeroed;
            // XRayModes.Unset sends nothing.
            set { SetMode(value); }
        }

        /// <summary>
        /// Gets the physical position of the X-Ray device.
        /// </summary>
        [Browsable(false)]
        public XRayPosition PhysPosition { get { return GetPhysPosition(); } }

        /// <summary>
        /// Sets or gets the position of the X-Ray device.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public XRayPosition Position
        {
            // Position uses command 91 and PhysPosition uses command 90; both decode the same
            // two-angle reply.
            get { return GetPosition(); }
            set { SetPosition(value); }
        }

        /// <summary>
        /// The major version number and a number describing the hardware revision as string.
        /// </summary>
        [Browsable(false)]
        public virtual string Version { get { return GetVersion(); } }

        /// <summary>
        /// Motor resolution per degree.
        /// </summary>
        [Browsable(false)]
        public virtual double Resolution { get { return 10; } }

        /// <summary>
        /// Indicates whether this instance is a High-Duty device.
        /// </summary>
        /// <value><c>true</c> if it is is a High-Duty device; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public virtual bool IsHD { get { return false; } }

        /// <summary>
        /// Gets the mean voltage.
        /// </summary>
        [Browsable(false)]
        public virtual double MeanVoltage { get { return GetMinMaxMeanInput(0, CASSYRanges.Box1V).Mean / 1.024 * 50; } }

        /// <summary>
        /// Gets the mean current.
        /// </summary>
        [Browsable(false)]
        public virtual double MeanCurrent { get { return GetMinMaxMeanInput(1, CASSYRanges.Box1V).Mean / 1.024 * 1.25; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.XRay"/> class.
        /// </summary>
        public XRay()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.XRay"/> class.
        /// </summary>
        /// <param name="container">Container.</param>
        public XRay(IContainer container)
            : this(container, Pids.XRay)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.XRay"/> class.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="pid">Pid (plugin identifier).</param>
        protected XRay(IContainer container, Pids pid)
            : base(container, pid, null, 1)
        {
        }

        #endregion

        #region CASSY public virtual methods

        internal override void InsertAllCASSYIO(CASSYIOs cassyios, CASSY indexCASSY)
        {
            // Only channel 0 is inserted, so cassyios[this, 0] in DrawGraphic is the only IO this
            // device has.
            cassyios.Insert(indexCASSY, CASSYIO.Create(this, 0));
        }

        internal override void DrawGraphic(CASSYGraphics g, CASSYIOs cassyios)
        {
            // Background is drawn first and the invalid overlay last, so the overlay covers the IO
            // graphic, device outline and base line.
            g.DrawBackground();
            CASSYIO cassyIO = cassyios[this, 0];
            if (cassyIO != null)
            {
                cassyIO.DrawGraphic(g, g.FullRect);
            }
            g.DrawXRay();
            g.DrawBaseLine("554 81");
            if (!Valid)
            {
                g.DrawInvalid(g.FullRect);
            }
        }

        #endregion

        #region New public methods declaration

        /// <summary>
        /// Gets the memory content.
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="index">Index.</param>
        public XRayData GetMemory(int index)
        {
            using (CASSYBuffer msg = new CASSYBuffer(this, 94, 19))
            {
                // An index of -1 asks for the current settings, while 0 and above select a stored
                // measurement; the reply is decoded differently in each case below.
                msg.AddInt16(index);
                if (!msg.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidXRayData);
                }

                // Voltage and current are fixed-point: raw 350 gives 35.0 and raw 100 gives 1.00,
                // the inverse of the scaling in SetData.
                XRayModes mode = (XRayModes)msg.GetInt16(1);
                double voltage = msg.GetInt16(3) / 10.0;
                double current = msg.GetInt16(5) / 100.0;
                double gateTime = msg.GetInt16(7);
                // Zero or negative raw gate times encode fractions as gateTime * 10 - 5. Raw -4
                // gives (-4 + 5) / 10 = 0.1 and raw 0 gives 0.5, the inverse of SetData's
                // encoding.
                if (gateTime <= 0.0)
                {
                    gateTime = (gateTime + 5) / 10.0;
                }
                // Angles arrive in motor steps. At Resolution 10, raw 25 gives 2.5.
                double deltaBeta = msg.GetInt16(9) / Resolution;
                double beta1 = msg.GetInt16(11) / Resolution;
                double beta2 = msg.GetInt16(13) / Resolution;
                int step;
                int steps;
                int count;
                // For a stored slot, offset 15 holds a 32-bit count and a negative count is
                // rejected. For the current settings, offsets 15 and 17 hold step and steps, and
                // count is set to -1.
                if (index >= 0)
                {
                    count = msg.GetInt32(15);
                    if (count < 0)
                    {
                        throw new CASSYException(Properties.Resources.InvalidXRayData);
                    }
                    step = 0;
                    steps = 0;
                }
                else
                {
                    step = msg.GetInt16(15);
                    steps = msg.GetInt16(17);
                    count = -1;
                }
                XRayData result;
                if (index >= 0)
                {
                    // The slot's angle is beta1 + index * deltaBeta. With beta1 4, deltaBeta 0.1
                    // and index 5 it is 4.5. Later flag checks overwrite earlier ones, so Coupled
                    // wins, giving target beta and sensor 2 * beta. With no flag set, the position
                    // is a default XRayPosition.
                    double beta = beta1 + index * deltaBeta;
                    XRayPosition position = new XRayPosition();
                    if ((mode & XRayModes.Sensor) != 0)
                    {
                        position = new XRayPosition(0.0, beta);
                    }
                    if ((mode & XRayModes.Target) != 0)
                    {
                        position = new XRayPosition(beta, 0.0);
                    }
                    if ((mode & XRayModes.Coupled) != 0)
                    {
                        position = new XRayPosition(beta, 2 * beta);
                    }
                    result = new XRayData(mode, voltage, current, position, beta, beta1, beta2,
                                          deltaBeta, gateTime, step, count, steps);
                }
                else
                {
                    double beta;
                    if ((mode & XRayModes.Sensor) != 0)
                    {
                        // Both Position and PhysPosition trigger further commands, so reading
                        // current settings costs three round-trips.
                        beta = Position.BetaSensor;
                    }
                    else
                    {
                        beta = Position.BetaTarget;
                    }
                    result = new XRayData(mode, voltage, current, PhysPosition, beta, beta1, beta2,
                                          deltaBeta, gateTime, step, count, steps);
                }
                return  result;
            }
        }

        #endregion

        #region New private methods declaration

        private XRayData GetData()
        {
            return GetMemory(-1);
        }

        private void SetData(XRayData value)
        {
            using (CASSYBuffer msg = new CASSYBuffer(this, 95, 1))
            {
                // The first word is left 0; SetMode places the mode in this slot of the same
                // seven-word layout.
                msg.AddInt16(0);
                msg.AddInt16((int)Math.Round(value.Voltage * 10));
                msg.AddInt16((int)Math.Round(value.Current * 100));
                // Gate times from 0.51 up to but not including 0.75 are snapped to 0.5 on the
                // passed value before encoding. So 0.6 becomes 0.5 and is sent as 0.5 * 10 - 5 =
                // 0.
                if (value.GateTime >= 0.51 && value.GateTime < 0.75)
                {
                    value.GateTime = 0.5;
                }
                if (value.GateTime < 0.51)
                {
                    // Fractional times are sent as value * 10 - 5, so 0.3 is sent as -2.
                    msg.AddInt16((int)Math.Round(value.GateTime * 10 - 5));
                }
                else
                {
                    // From 0.75 upward, whole numbers are sent: 0.75 rounds to 1 and 2.4 to 2.
                    msg.AddInt16((int)Math.Round(value.GateTime));
                }
                // Angles are sent as rounded step counts. At Resolution 10, 2.5 is sent as 25.
                msg.AddInt16((int)Math.Round(value.DeltaBeta * Resolution));
                msg.AddInt16((int)Math.Round(value.Beta1 * Resolution));
                msg.AddInt16((int)Math.Round(value.Beta2 * Resolution));
                if (!msg.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidXRayApparatus);
                }
            }
        }

        private void SetMode(XRayModes value)
        {
            // Unset is silently ignored, so no command is sent and no exception is thrown.
            if (value != XRayModes.Unset)
            {
                using (CASSYBuffer msg = new CASSYBuffer(this, 95, 1))
                {
                    msg.AddInt16((int)value);
                    msg.AddInt16(0);
                    msg.AddInt16(0);
                    msg.AddInt16(0);
                    msg.AddInt16(0);
                    msg.AddInt16(0);
                    msg.AddInt16(0);
                    if (!msg.Send())
                    {
                        throw new CASSYException(Properties.Resources.InvalidXRayApparatus);
                    }
                }
            }
        }

        private XRayPosition GetPhysPosition()
        {
            using (CASSYBuffer msg = new CASSYBuffer(this, 90, 5))
            {
                if (!msg.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidPosition);
                }
                // The reply holds the target angle at offset 1 and the sensor angle at offset 3,
                // both in steps. This is the same order SetPosition writes them in.
                return new XRayPosition(msg.GetInt16(1) / Resolution, msg.GetInt16(3) / Resolution);
            }
        }

        private XRayPosition GetPosition()
        {
            using (CASSYBuffer msg = new CASSYBuffer(this, 91, 5))
            {
                if (!msg.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidPosition);
                }
                return new XRayPosition(msg.GetInt16(1) / Resolution, msg.GetInt16(3) / Resolution);
            }
        }

        private void SetPosition(XRayPosition value)
        {
            double beta1 = value.BetaTarget;
            double beta2 = value.BetaSensor;
            // Only the target angle is wrapped. At Resolution 100 it goes into -180..180, so 370
            // becomes 10 and -200 becomes 160. Otherwise it goes into -360..360. The sensor angle
            // is sent unchanged.
            if (Resolution == 100)
            {
                while (beta1 > 180)
                {
                    beta1 -= 360;
                }
                while (beta1 < -180)
                {
                    beta1 += 360;
                }
            }
            else
            {
                while (beta1 > 360)
                {
                    beta1 -= 360;
                }
                while (beta1 < -360)
                {
                    beta1 += 360;
                }
            }
            using (CASSYBuffer msg = new CASSYBuffer(this, 92, 1))
            {
                msg.AddInt16((int)Math.Round(beta1 * Resolution));
                msg.AddInt16((int)Math.Round(beta2 * Resolution));
                if (!msg.Send())
                {
                    throw new CASSYException(Properties.Resources.InvalidPosition);
                }
            }
        }

        private string GetVersion()
        {
            // A closed device returns "ERROR" immediately, without polling.
            if (!IsOpen)
            {
                return "ERROR";
            }
            bool isXR = false;
            // Polls CASSYType up to 10 times, 100 ms apart, so it waits about one second before
            // reporting "XRay ERROR".
            for (int status = 0; status < 10; ++status)
            {
                if (CASSYType == CASSYTypes.XRay)
                {
                    isXR = true;
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
            if (!isXR)
            {
                return "XRay ERROR";
            }
            int hardware = HardwareVersion;
            int firmware = FirmwareVersion;
            // Firmware is shown with two decimals and hardware as a letter at 64 + hardware.
            // Firmware 123 with hardware 2 gives "1.23.B", and hardware 0 or below gives 'X'.
            // Negative firmware yields "ERROR." followed by the letter.
            double majorVersion = firmware / 100.0;
            char hardwareVersion = (char)((hardware <= 0) ? 'X' : ((64 + hardware) % 256));
            if (firmware >= 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0:F2}.{1}", majorVersion, hardwareVersion);
            }
            return string.Format(CultureInfo.InvariantCulture, "ERROR.{0}", hardwareVersion);
        }

        #endregion
    }
}
