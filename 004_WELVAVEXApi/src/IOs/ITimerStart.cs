/*
 * An internal interface with one settable TimerStart flag, unlike its public timer siblings.
 */
namespace WELVAVEX.Api.IOs
{
    interface ITimerStart
    {
        bool TimerStart { get; set; }
    }
}
