using System;

namespace Telvonex.Net.Ssdp.Private.Client
{
    /// <summary>
    /// This class represents event arguments structure used when a device
    /// has been found or lost.
    /// </summary>
    internal class SsdpDeviceNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Device may be null if the caller passes null; the parser never supplies a null one here.
        /// </summary>
        public SsdpDeviceNotifyEventArgs(SsdpDevice device)
        {
            Device = device;
        }
        /// <summary>
        /// The device which has been affected. Null if not available.
        /// </summary>
        public SsdpDevice Device { get; private set; }
    }
}
