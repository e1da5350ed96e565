/*
 * Turns a received SSDP packet into an SsdpDevice, or null when the LOCATION header is not an
 * absolute URI or CACHE-CONTROL carries no usable max-age. Other headers are optional: a missing
 * or malformed DATE, EXTERNALLOCATION or NTS only leaves that field null or None. The packet
 * endpoints and receiving subnet mask go into the connection data, with a second entry added when
 * an external location is present.
 */
using System;
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Telvonex.Core.Logging;
using Telvonex.Net.Ssdp.Private.Common;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal class SsdpDeviceParser
    {
        /// <summary>
        /// Captures the digits after max-age, allowing spaces around '='; e.g. "max-age = 1800"
        /// yields 1800, which becomes a 30-minute cache age.
        /// </summary>
        static readonly Regex CacheControlRegex = new Regex("max-age\\s*=\\s*([0-9]*)", RegexOptions.Compiled);

        public static SsdpDevice ParseDevice(SsdpPacket ssdpPacket, IPAddress receivingSubnetMask)
        {
            var dateHeaderValue = TryParseDateHeaderValue(ssdpPacket);
            var locationHeaderValue = ssdpPacket["LOCATION"];
            Uri location;
            // A relative or malformed LOCATION makes the whole packet unusable.
            if (!Uri.TryCreate(locationHeaderValue, UriKind.Absolute, out location))
                return null;

            var externalLocation = TryParseExternalLocation(ssdpPacket);
            var cacheControlHeaderValue = TryParseCacheControlHeaderValue(ssdpPacket);
            if (cacheControlHeaderValue == null) return null;

            var connectionHandler = new SsdpConnectionDataHandler(
                new SsdpDeviceConnectionInfo(
                    ssdpPacket.SourceIPEndPoint,
                    ssdpPacket.DestinationIPEndPoint,
                    receivingSubnetMask,
                    location,
                    isExternalLocation: false,
                    isDefaultLocation: false));

            if (externalLocation != null)
            {
                // The external location is stored as an extra connection entry marked
                // isExternalLocation, alongside the LOCATION entry built above.
                connectionHandler.AddInfo(
                    new SsdpDeviceConnectionInfo(
                        ssdpPacket.SourceIPEndPoint,
                        ssdpPacket.DestinationIPEndPoint,
                        receivingSubnetMask,
                        externalLocation,
                        isExternalLocation: true,
                        isDefaultLocation: false));
            }

            // The receive time is taken in UTC here, independent of the DATE header, which may be
            // null.
            return new SsdpDevice(
                cacheControlHeaderValue.Value,
                ssdpPacket.TryGetHeaderValue("SERVER"),
                ssdpPacket.TryGetHeaderValue("ST"),
                ssdpPacket["USN"],
                dateHeaderValue,
                DateTime.UtcNow,
                connectionHandler,
                TryParseNotificationTypeHeaderValue(ssdpPacket));
        }

        private static Uri TryParseExternalLocation(SsdpPacket ssdpPacket)
        {
            var externalLocationHeader = ssdpPacket.TryGetHeaderValue("EXTERNALLOCATION");
            // An empty, missing or non-absolute EXTERNALLOCATION yields null, so the device keeps
            // only its LOCATION entry.
            if (!string.IsNullOrEmpty(externalLocationHeader))
            {
                Uri externalLocation = null;
                if (Uri.TryCreate(externalLocationHeader, UriKind.Absolute, out externalLocation))
                {
                    return externalLocation;
                }
            }

            return null;
        }

        private static DateTime? TryParseDateHeaderValue(SsdpPacket ssdpPacket)
        {
            var dateHeaderValue = ssdpPacket.TryGetHeaderValue("DATE");
            if (!string.IsNullOrEmpty(dateHeaderValue))
            {
                DateTime parsedValue = DateTime.MinValue;
                // Exact parsing with the invariant culture means any DATE not in
                // SsdpConstants.DateTimeFormat becomes null rather than rejecting the device.
                if (DateTime.TryParseExact(dateHeaderValue, SsdpConstants.DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedValue))
                    return parsedValue;
            }

            return null;
        }

        private static NotificationType TryParseNotificationTypeHeaderValue(SsdpPacket ssdpPacket)
        {
            string notificationTypeHeaderValue = ssdpPacket.TryGetHeaderValue("NTS");
            if (string.IsNullOrEmpty(notificationTypeHeaderValue))
                return NotificationType.None;

            // The match is case-sensitive: "ssdp:alive" maps to Announce, "ssdp:byebye" to Leave,
            // and any other value is logged as an error and treated like an absent NTS.
            switch (notificationTypeHeaderValue)
            {
                case "ssdp:alive":
                    return NotificationType.Announce;
                case "ssdp:byebye":
                    return NotificationType.Leave;
                default:
                    Log.Error("Unknown notification type string: " + notificationTypeHeaderValue);
                    return NotificationType.None;
            }
        }

        private static TimeSpan? TryParseCacheControlHeaderValue(SsdpPacket ssdpPacket)
        {
            var cacheControlHeaderValue = ssdpPacket["CACHE-CONTROL"];
            if (!string.IsNullOrEmpty(cacheControlHeaderValue))
            {
                Match maxAgeMatch = CacheControlRegex.Match(cacheControlHeaderValue);
                int rawCacheControlData;
                // The pattern also matches an empty digit group, e.g. "max-age=", and digit
                // strings beyond int range; int.TryParse fails on both, so the packet is rejected.
                if (maxAgeMatch.Success && int.TryParse(maxAgeMatch.Groups[1].Value, out rawCacheControlData) &&
                    rawCacheControlData < TimeSpan.MaxValue.TotalSeconds && rawCacheControlData > TimeSpan.MinValue.TotalSeconds)
                    return TimeSpan.FromSeconds(rawCacheControlData);
            }

            return null;
        }
    }
}
