/*
 * Provides default scale bounds and a reset that takes an xyAxes flag.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IScaleMinMax
    {
        double DefaultMin { get; }
        double DefaultMax { get; }
        void ResetScale(bool xyAxes);
    }
}
