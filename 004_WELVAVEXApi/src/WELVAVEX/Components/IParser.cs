using System;

namespace WELVAVEX.Components
{
    /// <summary>
    /// Defines editing mathematical formulas.
    /// </summary>
    public interface IParser
    {
        /// <summary>
        /// Gets or sets the formula.
        /// </summary>
        string Formula { get; set; }

        /// <summary>
        /// Gets the calculation for the user, numeric constants may be insufficiently
        /// displayed, e.g. pi becomes 3.14159 depending on the number of decimal places.
        /// </summary>
        string MathFormula { get; }

        /// <summary>
        /// Gets position of a syntax error, -1 if there is no error.
        /// </summary>
        int ErrorPosition { get; }

        /// <summary>
        /// Gets the parsed value or 0.0 if a syntax error occurs, overwrite to set the value.
        /// </summary>
        double Value { get; set; }

        /// <summary>
        /// Gets value indicating whether formula constant or not, i.e. the value will always be same.
        /// </summary>
        bool IsConstant { get; }

        /// <summary>
        /// Raised after Formula has been parsed again; check ErrorPosition before using Value.
        /// </summary>
        event EventHandler FormulaParsed;
    }
}
