using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace WELVAVEX.Components
{
    /// <summary>
    /// Defines behaviour of quantities.
    /// </summary>
    public interface IQuantity : IText
    {
        /// <summary>
        /// Gets the sibling quantities.
        /// </summary>
        /// <value>
        /// The sibling quantities.
        /// </value>
        ReadOnlyCollection<IQuantity> SiblingQuantities { get; }

        /// <summary>
        /// Gets the name of the value for display etc.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }


        /// <summary>
        /// Gets the general label to distinguish from other values
        /// </summary>
        /// <value>
        /// The symbol.
        /// </value>
        string Symbol { get; }

        /// <summary>
        /// The tooltip text for this quantity, i.e. the definition after the IEC.
        /// </summary>
        /// <value>
        /// The tool tip text.
        /// </value>
        string ToolTipText { get; }

        /// <summary>
        /// Gets the physical quantity, most '/' are replaced by '.'
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        string Unit { get; }

        /// <summary>
        /// Gets lower limit of the output value.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        double Min { get; }

        /// <summary>
        /// Gets upper limit of the output value.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        double Max { get; }

        /// <summary>
        /// Gets factor scale/range, @see IOutputFormula.ValueDisplay.
        /// </summary>
        /// <value>
        /// The scale.
        /// </value>
        double Scale { get; }

        /// <summary>
        /// Gets number decimals for display.
        /// </summary>
        /// <value>
        /// The dec.
        /// </value>
        int Dec { get; }

        /// <summary>
        /// Gets a value indicating whether all quantities share the same number of decimals.
        /// </summary>
        /// <value>
        /// <c>true</c> if [dec for all]; otherwise, <c>false</c>.
        /// </value>
        bool DecForAll { get; }

        /// <summary>
        /// Gets a value indicating whether a switch is represented by two values, i.e. 0.0
        /// and 1.0.
        /// </summary>
        /// <value>
        ///   <c>true</c> if binary; otherwise, <c>false</c>.
        /// </value>
        bool Binary { get; }

        /// <summary>
        /// Gets the value, might be 1.0 and 0.0 for Binary values.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        double Value { get; }

        /// <summary>
        /// Gets the value color.
        /// </summary>
        /// <value>
        /// The color of the value.
        /// </value>
        Color ValueColor { get; }

        /// <summary>
        /// Gets the formatted value, <value>OverRange</value> will be true if the value is greater
        /// than <value>Max</value>, @see Scale.
        /// </summary>
        /// <value>
        /// The text of the value.
        /// </value>
        string ValueText { get; }

        /// <summary>
        /// Gets a value indicating whether the value is greater than <value>Max</value>
        /// </summary>
        /// <value>
        ///   <c>true</c> if [over range]; otherwise, <c>false</c>.
        /// </value>
        bool OverRange { get; }

        /// <summary>
        /// Gets the default x sibling quantity. Mostly this member isn't neccessary, because oscilloscope
        /// and thermometer, i.e. timebased, quantities share the same x-axis automatically. 
        /// For CASSY 2 this member returns the time quantity.
        /// </summary>
        IQuantity DefaultXQuantity { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is fft.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is fft; otherwise, <c>false</c>.
        /// </value>
        bool IsFft { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is correlation x.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is correlation x; otherwise, <c>false</c>.
        /// </value>
        bool IsCorrelationX { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is correlation y.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is correlation y; otherwise, <c>false</c>.
        /// </value>
        bool IsCorrelationY { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is mca x.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is mca x; otherwise, <c>false</c>.
        /// </value>
        bool IsMcaX { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is mca Y.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is mca Y; otherwise, <c>false</c>.
        /// </value>
        bool IsMcaY { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is p gaps.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is p gaps; otherwise, <c>false</c>.
        /// </value>
        bool IsPGaps { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is a manual input channel with given max, min, dec
        /// and probably updated from file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a manual input channel with given max, min, dec and probably updated from file; otherwise, <c>false</c>.
        /// </value>
        bool IsManualParameter { get; }

        /// <summary>
        /// Gets a value indicating whether a quantity is visible or not. User could switch this
        /// flag with <i>CASSY Lab - Measuring parameters - Edit quantity</i> to show a quantity in
        /// personal tables.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        bool Visible { get; }

        /// <summary>
        /// Occurs when name changed.
        /// </summary>
        event EventHandler NameChanged;

        /// <summary>
        /// Occurs when symbol changed.
        /// </summary>
        event EventHandler SymbolChanged;

        /// <summary>
        /// Occurs when text changed.
        /// </summary>
        event EventHandler TextChanged;

        /// <summary>
        /// Occurs when range changed.
        /// </summary>
        event EventHandler RangeChanged;
        //RangeChanged und ValueChanged wären in dieser Reihenfolge wünschenswert

        /// <summary>
        /// Occurs when value changed.
        /// </summary>
        event EventHandler ValueChanged;
    }
}
