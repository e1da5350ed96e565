namespace Telvonex.Net.Ssdp
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// A device that came or left, with its description.
    /// </summary>
    public class DevicePresenceEventArgs : EventArgs
    {
        public DevicePresenceEventArgs(SsdpDevice device, XDocument description)
        {
            Device = device;
            Description = description;
        }

        public SsdpDevice Device { get; private set; }

        public XDocument Description { get; private set; }
    }
}
