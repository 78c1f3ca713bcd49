/*
 * Adds to IQuantity a CASSYIO Input and a VisibleChanged event.
 */
using System;

namespace WELVAVEX.Api.IOs
{
    public interface IMtsQuantity : Components.IQuantity
    {
        CASSYIO Input { get; }

        event EventHandler VisibleChanged;
    }
}
