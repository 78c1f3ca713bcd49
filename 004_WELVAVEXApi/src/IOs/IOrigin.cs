using System;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// Where the zero of a range lies. Normal (zero on the left) and Middle are other names for
    /// Left and Center.
    /// </summary>
    public enum Origin { Left, Center, Right, Normal = Left, Middle = Center }

    /// <summary>
    /// The measurement kind and the origin together choose the active Range, and RangeChanged
    /// follows a change.
    /// </summary>
    public interface IOrigin
    {
        CASSYRange Range { get; }
        Measurement Measurement { get; set; }
        Origin Origin { get; set; }
        event EventHandler RangeChanged;
    }
}
