/*
 * Exposes one settable bool, TimerPendulum, for an implementer to switch.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ITimerPendulum
    {
        bool TimerPendulum { get; set; }
    }
}
