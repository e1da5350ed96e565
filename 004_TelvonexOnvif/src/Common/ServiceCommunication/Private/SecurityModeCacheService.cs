/*
 * Remembers, for each device host and port, which ONVIF security mode calls should use, in a
 * thread-safe dictionary shared by every caller. Get fills a missing entry with HTTP digest,
 * AddOrUpdate overwrites an entry, and Remove drops it so the next Get starts from digest again.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using Telvonex.Core.DependencyInjection;
using Telvonex.Onvif.Common.ServiceCommunication.Public;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    [SingleInstance]
    internal class SecurityModeCacheService : ISecurityModeCacheService
    {
        private const OnvifSecurityMode DefaultSecurityMode = OnvifSecurityMode.HttpDigest;

        private readonly ConcurrentDictionary<string, OnvifSecurityMode> deviceSecurityModeCache
            = new ConcurrentDictionary<string, OnvifSecurityMode>();

        public OnvifSecurityMode Get(Uri uri)
        {
            var key = FormatKey(uri);
            return deviceSecurityModeCache.GetOrAdd(key, DefaultSecurityMode);
        }

        public void AddOrUpdate(Uri uri, OnvifSecurityMode securityMode)
        {
            var key = FormatKey(uri);
            deviceSecurityModeCache.AddOrUpdate(key, securityMode, (k, v) => securityMode);
        }

        public void Remove(Uri uri)
        {
            var key = FormatKey(uri);
            OnvifSecurityMode _;
            deviceSecurityModeCache.TryRemove(key, out _);
        }

        private static string FormatKey(Uri url)
            => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", url.Host, url.Port);
    }
}
