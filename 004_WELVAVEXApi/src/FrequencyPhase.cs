namespace WELVAVEX.Api
{
    /// <summary>
    /// Frequency of a signal and its phase against a second signal, as the power analyser measures
    /// them.
    /// </summary>
    public struct FrequencyPhase
    {
        private readonly double frequency;
        private readonly double phase;

        /// <summary>
        /// Frequency in Hz.
        /// </summary>
        public double Frequency { get { return frequency; } }

        /// <summary>
        /// Phase in degrees, NaN if none could be determined.
        /// </summary>
        public double Phase { get { return phase; } }

        public FrequencyPhase(double frequency, double phase)
        {
            this.frequency = frequency;
            this.phase = phase;
        }
    }
}
