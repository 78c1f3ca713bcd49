/*
 * Exposes one read-only Triggered flag that callers can query.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ITriggered
    {
        bool Triggered { get; }
    }
}
