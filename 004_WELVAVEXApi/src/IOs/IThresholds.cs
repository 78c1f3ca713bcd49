/*
 * A persistent binary value with Threshold01 and Threshold10. It also holds settable trigger
 * quantities and a change event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
    public interface IThresholds : IPersistent
    {
        bool BinaryValue { get; set; }
        Threshold Threshold01 { get; }
        Threshold Threshold10 { get; }
        CASSYQuantity[] TriggerQuantities { get; set; }
        event EventHandler BinaryValueChanged;
    }
}
