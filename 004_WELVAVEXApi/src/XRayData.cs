namespace WELVAVEX.Api
{
    /// <summary>
    /// Angles of the goniometer arms of the X-ray apparatus in degrees. It is a value type, so a
    /// copy can be changed and then written back as a whole.
    /// </summary>
    public struct XRayPosition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.XRayPosition"/> struct.
        /// </summary>
        /// <param name="betaTarget">Angle of the target arm.</param>
        /// <param name="betaSensor">Angle of the sensor arm.</param>
        public XRayPosition(double betaTarget, double betaSensor)
            : this()
        {
            BetaTarget = betaTarget;
            BetaSensor = betaSensor;
        }

        /// <summary>
        /// Angle of the target arm.
        /// </summary>
        public double BetaTarget { get; set; }

        /// <summary>
        /// Angle of the sensor arm.
        /// </summary>
        public double BetaSensor { get; set; }
    }

    /// <summary>
    /// Parameter set of the X-ray apparatus as read by XRay.GetMemory: either the current settings
    /// (Counts is -1) or one stored scan reading (Counts of 0 or more).
    /// </summary>
    public class XRayData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.XRayData"/> class.
        /// </summary>
        public XRayData(XRayModes mode, double voltage, double current, XRayPosition position, double beta,
                        double beta1, double beta2, double deltaBeta, double gateTime, int step, int count, int steps)
        {
            Mode = mode;
            Voltage = voltage;
            Current = current;
            Position = position;
            Beta = beta;
            Beta1 = beta1;
            Beta2 = beta2;
            DeltaBeta = deltaBeta;
            GateTime = gateTime;
            Step = step;
            Counts = count;
            Steps = steps;
        }

        /// <summary>
        /// Functional mode flags.
        /// </summary>
        public XRayModes Mode { get; set; }

        /// <summary>
        /// High voltage in kV.
        /// </summary>
        public double Voltage { get; set; }

        /// <summary>
        /// Emission current in mA.
        /// </summary>
        public double Current { get; set; }

        /// <summary>
        /// Position of target and sensor arm.
        /// </summary>
        public XRayPosition Position { get; set; }

        /// <summary>
        /// Angle of the arm the mode moves.
        /// </summary>
        public double Beta { get; set; }

        /// <summary>
        /// Start angle of a scan.
        /// </summary>
        public double Beta1 { get; set; }

        /// <summary>
        /// End angle of a scan.
        /// </summary>
        public double Beta2 { get; set; }

        /// <summary>
        /// Angle step of a scan.
        /// </summary>
        public double DeltaBeta { get; set; }

        /// <summary>
        /// Measuring time per step in s.
        /// </summary>
        public double GateTime { get; set; }

        /// <summary>
        /// For the current settings the step a running scan has reached; 0 for a stored reading.
        /// </summary>
        public int Step { get; }

        /// <summary>
        /// For the current settings the number of steps of the scan; 0 for a stored reading.
        /// </summary>
        public int Steps { get; }

        /// <summary>
        /// Events counted for a stored reading, or -1 for the current settings.
        /// </summary>
        public int Counts { get; }

        /// <summary>
        /// Count rate per second of a stored reading, its counts divided by its gate time; 0 for
        /// the current settings, which hold no counts.
        /// </summary>
        public int Rate
        {
            get { return Counts > 0 && GateTime > 0 ? (int)System.Math.Round(Counts / GateTime) : 0; }
        }
    }
}
