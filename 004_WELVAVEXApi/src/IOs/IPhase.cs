/*
 * Exposes one flag telling whether the implementer is phase U.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IPhase
    {
        bool IsPhaseU { get; }
    }
}
