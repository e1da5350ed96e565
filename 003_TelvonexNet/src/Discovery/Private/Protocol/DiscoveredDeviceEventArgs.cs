/*
 * Carries one discovered device as an event payload; the constructor sets it, and callers outside
 * the class can only read it.
 */
namespace Telvonex.Net.Discovery.Private.Protocol
{
    using System;

    /// <summary>Event arguments for a discovered device.</summary>
    internal class DiscoveredDeviceEventArgs : EventArgs
    {
        public DiscoveredDeviceEventArgs(DiscoveryDevice device)
        {
            this.Device = device;
        }

        public DiscoveryDevice Device { get; private set; }
    }
}
