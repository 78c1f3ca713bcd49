/*
 * Provides two settable flags: DuringOscilloscopeOnly and SmallBeam.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IUltrasonic
    {
        bool DuringOscilloscopeOnly { get; set; }

        bool SmallBeam { get; set; }
    }
}
