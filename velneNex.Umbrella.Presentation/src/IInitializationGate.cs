/*
 * Exposes a gate's current GateStatus and a GateStatusChanged event.
 */
using System;

namespace velneNex.Umbrella.Presentation
{
    public interface IInitializationGate
    {
        GateStatus Status { get; }

        event EventHandler GateStatusChanged;
    }
}
