namespace WELVAVEX.Api.IOs {
    /// <summary>
    /// Kind of source a quantity belongs to; CASSYQuantity reports Input unless overridden.
    /// </summary>
    public enum QuantityType {
        Input,
        FastOscilloscope,
        SlowOscilloscope,
        McaOscilloscope,
        FrequencySource,
        Analysis,
        Manual
    }
}
