using System;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// How a raw input is reduced before it is shown: as is, averaged, root-mean-square, peak or
    /// AC. Last (the last value as is) and DC (the mean) are other names for Normal and Mean.
    /// </summary>
    public enum Measurement { Normal, Mean, Rms, Peak, AC, Last = Normal, DC = Mean }

    public interface IMeasurement
    {
        Measurement Measurement { get; set; }
        /// <summary>
        /// When this is false, MeanTime is fixed by the input and should not be offered for
        /// editing.
        /// </summary>
        bool VariableMeanTime { get; }
        double MeanTime { get; set; }
        event EventHandler MeasurementChanged;
        event EventHandler MeanTimeChanged;
    }
}
