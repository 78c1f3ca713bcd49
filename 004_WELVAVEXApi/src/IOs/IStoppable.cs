/*
 * Provides one settable Stopped flag; IXRayStatus builds on this interface.
 */
namespace WELVAVEX.Api.IOs
{
    public interface IStoppable
    {
        bool Stopped { get; set; }
    }
}
