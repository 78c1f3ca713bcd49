/*
 * Exposes one settable bool, TimerInvertEdges, for an implementer to switch.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ITimerInvertEdges
    {
        bool TimerInvertEdges { get; set; }
    }
}
