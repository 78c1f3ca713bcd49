using System.Drawing;

namespace WELVAVEX.Components
{
    /// <summary>
    /// see OnTreeMouseEnterItem
    /// </summary>
    public interface ITreeNodeColor
    {
        // see OnTreeMouseEnterItem
        Color Color { get; }
    }
}
