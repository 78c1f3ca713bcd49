using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Exposes two read-only lists of CASSYQuantity objects, the second named SensorQuantities2.
    /// </summary>
    public interface ISensorQuantities
    {
        ReadOnlyCollection<CASSYQuantity> SensorQuantities { get; }

        ReadOnlyCollection<CASSYQuantity> SensorQuantities2 { get; }
    }
}
