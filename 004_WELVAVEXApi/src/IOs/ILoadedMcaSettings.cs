/*
 * Collects McaSettings objects added one at a time and returns them by index.
 */
namespace WELVAVEX.Api.IOs
{
    public interface ILoadedMcaSettings
    {
        int Count { get; }
        void AddLoadedSettings(McaSettings settings);
        McaSettings GetLoadedSettings(int index);
    }
}
