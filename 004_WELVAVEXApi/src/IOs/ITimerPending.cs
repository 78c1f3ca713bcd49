/*
 * Exposes one settable bool, TimerPending, for an implementer to switch.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ITimerPending
    {
        bool TimerPending { get; set; }
    }
}
