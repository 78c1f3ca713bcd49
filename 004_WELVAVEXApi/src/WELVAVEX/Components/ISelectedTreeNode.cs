/*
 * Provides a settable Selected flag and a read-only SelectableInAddition flag for tree nodes.
 */
namespace WELVAVEX.Components
{
    public interface ISelectedTreeNode
    {
        bool Selected { get; set; }

        bool SelectableInAddition { get; }
    }

}
