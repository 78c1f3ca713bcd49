namespace WELVAVEX.Components
{
    /// <summary>
    /// If the element is a node in CASSY Lab's measuring parameters tree, the option
    /// HowToMark asks this interface for wanted behaviour. In the manual see
    /// CASSY Interface XCommand_SetHowtomark.
    /// </summary>
    public interface IShowInvalidMark
    {
        /// <summary>
        /// When true, the node shows the mark for invalid values.
        /// </summary>
        bool ShowInvalidMark { get; }
    }
}
