namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Represents the arguments of a CASSY ProgressChanged event.
    /// </summary>
    public class ProgressEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets the current, new progress percentage.
        /// </summary>
        /// <value>The current percentage as half up rounded integer.</value>
        public int Value { get; }
        /// <summary>
        /// Gets the maximum, overall percentage.
        /// </summary>
        /// <value>The maximum percentage as half up rounded integer.</value>
        public int Max { get; }
        /// <summary>
        /// Is true if the percentage step has increased just by one.
        /// </summary>
        /// <value><c>true</c> if the percentage step has just increased, otherwise, <c>false</c>.</value>
        public bool Step { get; }
        /// <summary>
        /// Used for single-step notifications; Value and Max stay 0.
        /// </summary>
        internal ProgressEventArgs(bool step) { Step = step; }

        /// <summary>
        /// Used for percentage reports; Step stays false.
        /// </summary>
        internal ProgressEventArgs(int value, int max)
        {
            Value = value;
            Max = max;
        }
    }
}
