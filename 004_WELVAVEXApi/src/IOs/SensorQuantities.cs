using System.Collections.Generic;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// The quantities a box offers for one sensor (see ISensorQuantities); the box hands them out as
    /// a ReadOnlyCollection.
    /// </summary>
    public class SensorQuantities : List<CASSYQuantity>
    {
    }

    /// <summary>
    /// Marks a quantity that can show the root-mean-square value (Measurement.Rms).
    /// </summary>
    public interface IRmsMeasurement : IMeasurement
    {
    }
}
