/*
 * Holds one immutable snapshot of eighteen drive readings, pairing target and actual values for
 * voltage, frequency, speed and position with DC-link, excitation, current, angular shift and
 * commutation values. Every value is set once through the constructor and read back through
 * get-only properties, so a snapshot can be passed around or copied without being changed.
 */
namespace WELVAVEX.Api
{
    /// <summary>
    /// As a struct it is copied by value, and its default or parameterless instance has every
    /// reading at 0, which looks the same as a real snapshot whose readings are all zero.
    /// </summary>
    public struct CcMeasurements
    {
        /// <summary>
        /// Readonly fields can be assigned only in the constructor, which keeps each snapshot fixed
        /// after it is built.
        /// </summary>
        private readonly double targetVoltage;
        private readonly double actualVoltage;
        private readonly double dcLinkVoltage;
        private readonly double dcLinkCurrent;
        private readonly double excitationVoltage;
        private readonly double excitationCurrent;
        private readonly double actualCurrent;
        private readonly double angularShift;
        private readonly double targetFrequency;
        private readonly double actualFrequency;
        private readonly double targetSpeed;
        private readonly double actualSpeed;
        private readonly double targetPosition;
        private readonly double actualPosition;
        private readonly double rotaryLutVector;
        private readonly double digitalTachoLocation;
        private readonly double blockCommutationLocation;
        private readonly double sineCommutationLocation;

        /// <summary>
        /// Properties have getters only, so callers cannot alter a reading after construction.
        /// </summary>
        public double TargetVoltage { get { return targetVoltage; } }
        public double ActualVoltage { get { return actualVoltage; } }
        public double DcLinkVoltage { get { return dcLinkVoltage; } }
        public double DcLinkCurrent { get { return dcLinkCurrent; } }
        public double ExcitationVoltage { get { return excitationVoltage; } }
        public double ExcitationCurrent { get { return excitationCurrent; } }
        public double ActualCurrent { get { return actualCurrent; } }
        public double AngularShift { get { return angularShift; } }
        public double TargetFrequency { get { return targetFrequency; } }
        public double ActualFrequency { get { return actualFrequency; } }
        public double TargetSpeed { get { return targetSpeed; } }
        public double ActualSpeed { get { return actualSpeed; } }
        public double TargetPosition { get { return targetPosition; } }
        public double ActualPosition { get { return actualPosition; } }
        public double RotaryLutVector { get { return rotaryLutVector; } }
        public double DigitalTachoLocation { get { return digitalTachoLocation; } }
        public double BlockCommutationLocation { get { return blockCommutationLocation; } }
        public double SineCommutationLocation { get { return sineCommutationLocation; } }

        /// <summary>
        /// All eighteen parameters are doubles taken in field order, so a positional call that
        /// swaps two of them still compiles and silently stores each value under the wrong reading.
        /// </summary>
        public CcMeasurements(double targetVoltage, double actualVoltage, double dcLinkVoltage, double dcLinkCurrent, double excitationVoltage, double excitationCurrent, double actualCurrent, double angularShift, double targetFrequency, double actualFrequency, double targetSpeed, double actualSpeed, double targetPosition, double actualPosition, double rotaryLutVector, double digitalTachoLocation, double blockCommutationLocation, double sineCommutationLocation)
        {
            // No unit or range is checked here; any double, including NaN or infinity, is stored
            // as given.
            this.targetVoltage = targetVoltage;
            this.actualVoltage = actualVoltage;
            this.dcLinkVoltage = dcLinkVoltage;
            this.dcLinkCurrent = dcLinkCurrent;
            this.excitationVoltage = excitationVoltage;
            this.excitationCurrent = excitationCurrent;
            this.actualCurrent = actualCurrent;
            this.angularShift = angularShift;
            this.targetFrequency = targetFrequency;
            this.actualFrequency = actualFrequency;
            this.targetSpeed = targetSpeed;
            this.actualSpeed = actualSpeed;
            this.targetPosition = targetPosition;
            this.actualPosition = actualPosition;
            this.rotaryLutVector = rotaryLutVector;
            this.digitalTachoLocation = digitalTachoLocation;
            this.blockCommutationLocation = blockCommutationLocation;
            this.sineCommutationLocation = sineCommutationLocation;
        }
    }
}
