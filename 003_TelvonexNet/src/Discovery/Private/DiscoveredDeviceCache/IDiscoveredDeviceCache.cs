/*
 * Keeps discovered devices under their discovery id: entries are added or updated, removed, and
 * read back as cached devices for a given time.
 */
namespace Telvonex.Net.Discovery.Private.DiscoveredDeviceCache
{
    using System;
    using System.Collections.Generic;

    internal interface IDiscoveredDeviceCache
    {
        void AddOrUpdate(DiscoveryId discoveryId, DiscoveryDevice device);

        void Remove(DiscoveryId discoveryId, DiscoveryDevice device);

        IList<CachedDevice> GetDevices(DateTime maxAge);
    }
}
