namespace Telvonex.Net.Discovery.Private.DiscoveredDeviceCache
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;

    /// <summary>Handles the caching of discovered devices.</summary>
    internal class DiscoveredDeviceCache : IDiscoveredDeviceCache
    {
        #region Fields

        private const int DefaultMaxResponsesPerDevice = 100;
        /// <summary>
        /// Used both as the maximum announcement age and as the interval between discard passes.
        /// </summary>
        private static readonly TimeSpan DefaultMaxCacheAge = TimeSpan.FromHours(1);

        private readonly ITimeSource timeSource;

        // The maximum age of any cached announcement.
        private readonly TimeSpan maxCacheAge = DefaultMaxCacheAge;

        private readonly int maxResponsesPerDevice;

        private readonly object syncRoot = new object();

        // The last time when devices older than the maximum age was removed from the cache.
        private DateTime lastDiscard = DateTime.MinValue;

        // Contains all devices in the cache.
        private Dictionary<DiscoveryId, CachedDevice> cachedDevices = new Dictionary<DiscoveryId, CachedDevice>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// maxResponsesPerDevice must be at least 1, because CachedDevice trims only one entry per
        /// add and a cap of 0 would make every add empty the list.
        /// </summary>
        public DiscoveredDeviceCache(ITimeSource timeSource, int maxResponsesPerDevice = DefaultMaxResponsesPerDevice)
        {
            Parameter.RequiresNotNull(timeSource);
            Parameter.Requires(maxResponsesPerDevice > 0, "maxResponsesPerDevice can't be less than 1");

            this.timeSource = timeSource;
            this.maxResponsesPerDevice = maxResponsesPerDevice;
        }

        /// <summary>
        /// maxCacheAge is not checked here. A zero age makes every call run a discard pass.
        /// </summary>
        internal DiscoveredDeviceCache(ITimeSource timeSource, TimeSpan maxCacheAge, int maxResponsesPerDevice = DefaultMaxResponsesPerDevice)
        {
            Parameter.RequiresNotNull(timeSource);
            Parameter.Requires(maxResponsesPerDevice > 0, "maxResponsesPerDevice can't be less than 1");

            this.timeSource = timeSource;
            this.maxCacheAge = maxCacheAge;
            this.maxResponsesPerDevice = maxResponsesPerDevice;
        }

        #endregion Constructors

        #region Properties

        /// <summary>Gets the maximum age of a cached device.</summary>
        public TimeSpan MaxCacheAge => maxCacheAge;

        #endregion Properties

        #region Methods

        /// <summary>
        /// <para>
        /// Adds or updates the provided device to the cache.
        /// </para>
        /// <para>
        /// If the provided device is already a member of the cache, just the timestamp
        /// for the provided device will be updated.
        /// </para>
        /// </summary>
        public void AddOrUpdate(DiscoveryId discoveryId, DiscoveryDevice device)
        {
            // The discard runs before the new announcement is added, so the entry just added is
            // never dropped in the same call.
            Parameter.RequiresNotNull(device);

            lock (this.syncRoot)
            {
                // Discard old devices from the cache.
                this.DiscardOldDevices();

                CachedDevice discoveredDevice;
                // Announcements are stamped with UTC time from the injected source. GetDevices
                // compares against these stamps, so its maxAge should be UTC as well.
                var newAnnouncement = new CachedAnnouncement(device, timeSource.GetUtcTime());
                if (this.cachedDevices.TryGetValue(discoveryId, out discoveredDevice))
                {
                    // Update the device.
                    discoveredDevice.AddOrUpdate(newAnnouncement);
                }
                else
                {
                    // Device not found in cache. Add it.
                    discoveredDevice = new CachedDevice(discoveryId, this.maxResponsesPerDevice);
                    // A fresh device holds one announcement, so it is never added with an empty
                    // list.
                    discoveredDevice.AddOrUpdate(newAnnouncement);
                    this.cachedDevices.Add(discoveryId, discoveredDevice);
                }
            }
        }

        /// <summary>Removes the provided device from the cache.</summary>
        public void Remove(DiscoveryId discoveryId, DiscoveryDevice device)
        {
            Parameter.RequiresNotNull(device);

            lock (this.syncRoot)
            {
                // Discard old devices from the cache.
                this.DiscardOldDevices();

                // The whole device is dropped by id, whatever its announcements. The device
                // argument is checked for null but not otherwise used, and an unknown id is
                // ignored.
                this.cachedDevices.Remove(discoveryId);
            }
        }

        /// <summary>
        /// <para>
        /// Gets all the devices in the cache that have announcements not older than the
        /// specified date.
        /// </para>
        /// <para>
        /// Every request to <see cref="GetDevices(DateTime)"/> and every adding of a device
        /// (using <see cref="AddOrUpdate(DiscoveryId,DiscoveryDevice)"/>) might
        /// trigger old devices to be removed from the cache.
        /// </para>
        /// </summary>
        public IList<CachedDevice> GetDevices(DateTime maxAge)
        {
            lock (this.syncRoot)
            {
                // Discard old devices from the cache.
                this.DiscardOldDevices();

                // Builds filtered copies, so the result never exposes the cache's own lists.
                // Devices with nothing newer than maxAge are left out.
                var cachedDevicesByAge = from deviceWithAge in
                                             from device in this.cachedDevices.Values
                                             select
                                                 new
                                                 {
                                                     cachedDevice = device,
                                                     cachedDevicesByAge = device.GetCachedDeviceByAge(maxAge)
                                                 }
                                             where deviceWithAge.cachedDevicesByAge.NumberOfCachedAnnouncements > 0
                                             select deviceWithAge.cachedDevicesByAge;

                // ToList runs inside the lock. A deferred query would read the dictionary after
                // the lock is released.
                return cachedDevicesByAge.ToList();
            }
        }

        /// <summary>
        /// Runs at most once per maxCacheAge. Between passes, entries can be up to about twice
        /// maxCacheAge old, which is why GetDevices filters by age itself.
        /// </summary>
        private void DiscardOldDevices()
        {
            // lastDiscard starts at MinValue, so the first call always runs a pass.
            if (this.GetDiscardTime() <= this.timeSource.GetUtcTime())
            {
                // Remove all devices older than the max age.
                DateTime maxAge = this.timeSource.GetUtcTime() - this.maxCacheAge;

                // RemoveTooOld swaps each device's list but does not change the dictionary, so
                // this loop is allowed.
                foreach (var device in this.cachedDevices.Values)
                {
                    device.RemoveTooOld(maxAge);
                }

                // Rebuilds the dictionary without devices that are now empty, so GetDevices never
                // finds an empty device from an earlier pass.
                this.cachedDevices = this.cachedDevices.Where(device => device.Value.NumberOfCachedAnnouncements > 0).ToDictionary(
                    device => device.Key, device => device.Value);

                this.lastDiscard = this.timeSource.GetUtcTime();
            }
        }

        private DateTime GetDiscardTime()
        {
            // Sums ticks as long first, because DateTime addition past MaxValue throws. Example:
            // MinValue has 0 ticks, plus one hour is 36,000,000,000 ticks, which fits. A huge
            // maxCacheAge gets clamped to MaxValue instead.
            long discardTimeTicks = this.lastDiscard.Ticks + this.maxCacheAge.Ticks;

            if (discardTimeTicks > DateTime.MaxValue.Ticks)
            {
                return DateTime.MaxValue;
            }

            return this.lastDiscard + this.maxCacheAge;
        }
        #endregion Methods
    }
}
