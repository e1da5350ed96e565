namespace Telvonex.Net.Discovery.Private.DiscoveredDeviceCache
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;

    /// <summary>Contains one device in the cache.</summary>
    internal class CachedDevice
    {
        #region Fields

        private readonly int maxCachedServices;
        private List<CachedAnnouncement> cachedAnnouncements;

        #endregion Fields

        #region Constructors

        public CachedDevice(DiscoveryId discoveryId, int maxCachedServices)
        {
            Parameter.RequiresNotNull(discoveryId);

            this.DiscoveryId = discoveryId;
            this.cachedAnnouncements = new List<CachedAnnouncement>();
            this.maxCachedServices = maxCachedServices;
        }

        #endregion Constructors

        #region Properties

        /// <summary>Gets the id of this discovery.</summary>
        public DiscoveryId DiscoveryId { get; }

        /// <summary>Gets the number of cached announcements of this device.</summary>
        public int NumberOfCachedAnnouncements => this.cachedAnnouncements.Count;

        /// <summary>Gets the cached announcements of this device.</summary>
        public IList<CachedAnnouncement> CachedAnnouncements => this.cachedAnnouncements;

        #endregion Properties

        #region Methods

        /// <summary>
        /// <para>
        /// Adds or updates the provided announcement in the cache.
        /// </para>
        /// <para>
        /// If an equal announcement is already a member of the cache, it is replaced by the
        /// provided one, which gets the newest timestamp.
        /// </para>
        /// </summary>
        public void AddOrUpdate(CachedAnnouncement newAnnouncement)
        {
            // Search for old announcement from the device.
            CachedAnnouncement oldAnnouncement =
                this.cachedAnnouncements.Find(a => a.Equals(newAnnouncement));

            // Only the first equal entry is removed, so the list holds at most one announcement
            // per address and interface pair.
            if (oldAnnouncement != null)
            {
                // Removing and re-adding moves the entry to the end, which keeps the list in
                // insertion order, oldest first. RemoveTooOld and GetCachedDeviceByAge rely on
                // that order.
                this.cachedAnnouncements.Remove(oldAnnouncement);
                // Carries a known model name over when the newer announcement has none, so a
                // repeat announcement does not blank it.
                UpdateModelName(newAnnouncement, oldAnnouncement);
            }

            this.cachedAnnouncements.Add(newAnnouncement);

            // At most one entry is added per call, so dropping one from the front keeps the count
            // at the cap. Index 0 is the least recently added announcement.
            if (this.NumberOfCachedAnnouncements > this.maxCachedServices)
            {
                this.cachedAnnouncements.RemoveAt(0);
            }
        }

        /// <summary>Removes all announcements that are older than the specified date from the cache.</summary>
        public void RemoveTooOld(DateTime maxAge)
        {
            // SkipWhile stops at the first announcement that is new enough. This only removes
            // every old entry because the list is ordered by timestamp, oldest first. Timestamps
            // come from the time source on each add, so a clock that steps back can break that
            // order.
            this.cachedAnnouncements =
                this.cachedAnnouncements.SkipWhile(announcement => announcement.Timestamp < maxAge).ToList();
        }

        /// <summary>Gets a copy of this device holding only the announcements that are not older than the specified date.</summary>
        public CachedDevice GetCachedDeviceByAge(DateTime maxAge)
        {
            // The copy gets the same cap and id but its own list, so the caller can change its
            // list without touching the cache.
            CachedDevice cachedDeviceByAge = new CachedDevice(this.DiscoveryId, this.maxCachedServices);
            cachedDeviceByAge.cachedAnnouncements.AddRange(
                this.cachedAnnouncements.SkipWhile(announcement => announcement.Timestamp < maxAge));

            return cachedDeviceByAge;
        }

        /// <summary>
        /// Does nothing when either announcement has no device.
        /// </summary>
        private static void UpdateModelName(CachedAnnouncement newAnnouncement, CachedAnnouncement oldAnnouncement)
        {
            var newDevice = newAnnouncement.Device;
            var oldDevice = oldAnnouncement.Device;

            if (newDevice == null || oldDevice == null)
            {
                return;
            }

            if (HasModelName(oldDevice) && !HasModelName(newDevice))
            {
                newDevice.ModelName = oldDevice.ModelName;
            }
        }

        private static bool HasModelName(DiscoveryDevice announcement)
        {
            return !string.IsNullOrEmpty(announcement.ModelName);
        }

        #endregion Methods
    }
}
