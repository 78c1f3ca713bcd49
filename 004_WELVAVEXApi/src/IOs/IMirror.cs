/*
 * Exposes which Mirror variant applies and a call to perform it.
 */
namespace WELVAVEX.Api.IOs
{
    public enum Mirror { MirrorS, MirrorA }

    public interface IMirror
    {
        Mirror Mirror { get; }
        void DoMirror();
    }
}
