namespace WELVAVEX.Api.IOs {
    /// <summary>
    /// Kind of source a quantity belongs to; CASSYQuantity reports Input unless overridden. Output
    /// marks a quantity that is not measured but is an output.
    /// </summary>
    public enum QuantityType {
        Input,
        FastOscilloscope,
        SlowOscilloscope,
        McaOscilloscope,
        FrequencySource,
        Analysis,
        Manual,
        Output
    }
}
