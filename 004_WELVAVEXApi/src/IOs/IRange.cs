/*
 * Exposes a collection of CASSYRange choices, a settable RangeIndex and the current Range with its
 * Measurement and Origin. IRangeMax adds a settable RangeMax.
 */
using WELVAVEX.Components;
using System;

namespace WELVAVEX.Api.IOs
{
    public interface IRange
    {
        EventCollection<CASSYRange> Ranges { get; }
        CASSYRange Range { get; }
        int RangeIndex { get; set; }
        Measurement Measurement { get; }
        Origin Origin { get; }
        event EventHandler RangeChanged;
    }

    public interface IRangeMax : IRange
    {
        double RangeMax { get; set; }
    }
}
