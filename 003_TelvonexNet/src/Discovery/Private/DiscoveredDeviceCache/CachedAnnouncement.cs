/*
 * Pairs a discovered device with the time it was seen, defining equality so announcements with
 * equal device address and interface id match whatever their timestamps.
 */
namespace Telvonex.Net.Discovery.Private.DiscoveredDeviceCache
{
    using System;

    /// <summary>Represents a cached DiscoveryDevice together with its timestamp.</summary>
    internal class CachedAnnouncement
    {
        public CachedAnnouncement(DiscoveryDevice device, DateTime timestamp)
        {
            this.Device = device;
            this.Timestamp = timestamp;
        }

        public DiscoveryDevice Device { get; private set; }

        public DateTime Timestamp { get; private set; }

        public override bool Equals(object obj)
        {
            var deviceObj = obj as CachedAnnouncement;

            if (deviceObj == null)
            {
                return false;
            }

            // The timestamp takes no part, so a newer announcement of the same endpoint equals an
            // older one.
            return this.Device.Address.Equals(deviceObj.Device.Address)
                && this.Device.InterfaceId.Equals(deviceObj.Device.InterfaceId);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, keeping equal announcements hash-equal.
            return this.Device.Address.GetHashCode() ^ this.Device.InterfaceId.GetHashCode();
        }
    }
}
