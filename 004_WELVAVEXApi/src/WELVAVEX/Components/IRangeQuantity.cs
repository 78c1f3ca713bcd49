namespace WELVAVEX.Components
{
    /// <summary>
    /// A quantity whose limits and decimals the user can edit. Min is expected to stay below Max.
    /// </summary>
    public interface IRangeQuantity : IQuantity
    {
        /// <summary>
        /// Gets or sets gets lower limit of the output value
        /// </summary>
        new double Min { get; set; }

        /// <summary>
        /// Gets or sets gets upper limit of the output value
        /// </summary>
        new double Max { get; set; }

        /// <summary>
        /// Gets or sets gets number decimals for display, five significant digits are default, however setting values &lt; -2
        /// leads to display of all five significant digits
        /// </summary>
        new int Dec { get; set; }
    }
}
