using System.Linq;

namespace WELVAVEX.Components
{
    /// <summary>
    /// Defines behavior of editable quantities.
    /// </summary>
    public interface IEditQuantity : IQuantity
    {
        /// <summary>
        /// Gets or sets gets the name of the value for display etc.
        /// </summary>
        new string Name { get; set; }

        /// <summary>
        /// Gets or sets general label to distinguish from other values
        /// </summary>
        new string Symbol { get; set; }

        /// <summary>
        /// Gets or sets the physical quantity, i.e. the SI unit for the value
        /// </summary>
        new string Unit { get; set; }

        /// <summary>
        /// Gets or sets lower limit of the output value
        /// </summary>
        new double Min { get; set; }

        /// <summary>
        /// Gets or sets upper limit of the output value
        /// </summary>
        new double Max { get; set; }

        /// <summary>
        /// Gets or sets number decimals for display, five significant digits are default, however setting values &lt; -2
        /// leads to display of all five significant digits
        /// </summary>
        new int Dec { get; set; }

        /// <summary>
        /// When false, the user cannot edit the name, symbol and unit.
        /// </summary>
        bool NameSymbolUnitEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the number of decimals could be changed by the user or not. If this
        /// value is <b>false</b> then calls to AutoDecimal menus option will be ignored.
        /// </summary>
        bool DecEnabled { get; }
    }
}
