/*
 * A persistent output driven by a formula parser. It exposes its symbol, current value, validity
 * and ValueDisplay choice, and raises ValueChanged.
 */
using System;

namespace WELVAVEX.Api.IOs
{
    public enum ValueDisplay { None, Boolean, Percent }

    public interface IOutputFormula : IPersistent
    {
        Components.IParser Parser { get; set; }
        bool Selected { get; }
        ValueDisplay ValueDisplay { get; }
        string Symbol { get; }
        double Value { get; }
        bool ValueValid { get; }
        event EventHandler ValueChanged;
    }
}
