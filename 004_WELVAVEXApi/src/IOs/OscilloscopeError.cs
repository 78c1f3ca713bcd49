/*
 * Lists the reasons reported for an oscilloscope setup. None is the zero default, followed by
 * seven specific cases.
 */
namespace WELVAVEX.Api.IOs
{
    public enum OscilloscopeError
    {
        None,
        SingleMeasurement,
        IncompatibleCASSYIO,
        IncompatibleQuantities,
        IncompatibleCASSYs,
        IncompatibleOscilloscopeInterval,
        ManyValues,
        TooManyValues
    }

}
