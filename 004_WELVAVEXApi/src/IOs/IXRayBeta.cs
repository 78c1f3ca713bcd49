/*
 * Provides settable beta range bounds with read-only decimals and remaining time.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IXRayBeta
    {
        double RangeMin { get; set; }

        double RangeMax { get; set; }

        int Dec { get; }

        double RemainingTime { get; }
    }
}
