namespace WELVAVEX.Components
{
    /// <summary>
    /// Gets a textual representation, in C++ toString(), i.e. 'Formatted' in future
    /// versions of C#.
    /// </summary>
    public interface IText
    {
        /// <summary>
        /// Gets a textual representation of the object.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        string Text { get; }
    }
}
