/*
 * Provides a settable TimerStop flag together with an integer TimerStopCount.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ITimerStop
    {
        bool TimerStop { get; set; }
        int TimerStopCount { get; set; }
    }
}
