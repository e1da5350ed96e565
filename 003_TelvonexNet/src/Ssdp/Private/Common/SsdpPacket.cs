/*
 * Builds SSDP packets to send and holds packets parsed from received text. Headers are kept in one
 * ordered list, and the indexer looks a name up without regard to case, so setting a header twice
 * leaves one entry at its first position with the last value. The three factory methods set the
 * start line, destination and headers from search or server settings. Both server packets share
 * the device headers (location, optional external location, server string) and add the settings'
 * extra headers last, so those can replace any earlier header. ConvertToBytePacket then writes the
 * start line, the headers and a blank line as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Telvonex.Net.Ssdp.Private.Server;

namespace Telvonex.Net.Ssdp.Private.Common
{
    /// <summary>
    /// An SSDP packet: an HTTP start line and headers over UDP, with no body.
    /// </summary>
    internal class SsdpPacket
    {
        /// <summary>
        /// SsdpPacketParser compares a received first line to these after trimming it, without
        /// regard to case.
        /// </summary>
        public const string SearchStartLine = "M-SEARCH * HTTP/1.1";
        public const string NotifyStartLine = "NOTIFY * HTTP/1.1";
        public const string ResponseStartLine = "HTTP/1.1 200 OK";

        // Header names are matched without regard to case; the order is kept for sending.
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public SsdpPacket(string startLine)
        {
            StartLine = startLine;
        }

        public string StartLine { get; private set; }

        /// <summary>The sender; for a packet to send, unset.</summary>
        public IPEndPoint SourceIPEndPoint { get; set; }

        /// <summary>Where the packet is sent, or the local endpoint it was received on.</summary>
        public IPEndPoint DestinationIPEndPoint { get; set; }

        /// <summary>The header's value, or null if the packet has no such header; setting replaces it.</summary>
        public string this[string name]
        {
            get
            {
                var index = IndexOf(name);
                // A header that is present but empty, such as EXT, gives an empty string rather
                // than null.
                return index < 0 ? null : headers[index].Value;
            }

            set
            {
                var index = IndexOf(name);
                // The stored key takes the casing of the name just used, so re-setting "st" would
                // send "st: ..." at ST's old position.
                var header = new KeyValuePair<string, string>(name, value);
                if (index < 0)
                {
                    // A null value is still added; ConvertToBytePacket writes it as "NAME: " with
                    // nothing after.
                    headers.Add(header);
                }
                else
                {
                    headers[index] = header;
                }
            }
        }

        public static SsdpPacket CreateSearchPacket(SsdpSearchSettings settings, TimeSpan maxWaitTime)
        {
            var packet = new SsdpPacket(SearchStartLine) { DestinationIPEndPoint = settings.MulticastIPEndpoint };
            packet["HOST"] = settings.MulticastIPEndpoint.ToString();
            packet["MAN"] = "\"ssdp:discover\"";
            // Without a timeout in the settings, MX is maxWaitTime cut to whole seconds, e.g. 2.9
            // s gives "2".
            packet["MX"] = (settings.TimeOutInSeconds ?? (int)maxWaitTime.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            packet["ST"] = settings.SearchTarget ?? "ssdp:all";
            return packet;
        }

        /// <summary>The answer to a search, sent to the searcher.</summary>
        public static SsdpPacket CreateResponsePacket(SsdpServerSettings settings, IPEndPoint destination, IPEndPoint webServerEndpoint)
        {
            var packet = new SsdpPacket(ResponseStartLine) { DestinationIPEndPoint = destination };
            packet["CACHE-CONTROL"] = MaxAge(settings);
            // The "r" format gives the RFC 1123 form, taken from UTC time with the invariant
            // culture.
            packet["DATE"] = DateTime.UtcNow.ToString(SsdpConstants.DateTimeFormat, CultureInfo.InvariantCulture);
            packet["EXT"] = string.Empty;
            // The order here is the order sent; extra headers come last so they can overwrite a
            // standard header in its place.
            AddDeviceHeaders(packet, settings, webServerEndpoint);
            packet["ST"] = settings.SearchTarget;
            packet["USN"] = UniqueServiceName(settings);
            AddExtraHeaders(packet, settings);
            return packet;
        }

        /// <summary>
        /// An announcement to the multicast group that the device is there (Announce) or leaves
        /// (Leave). Both carry the location and the cache time, which a receiver reads of either.
        /// </summary>
        public static SsdpPacket CreateNotifyPacket(SsdpServerSettings settings, IPEndPoint webServerEndpoint, NotificationType notificationType)
        {
            var packet = new SsdpPacket(NotifyStartLine) { DestinationIPEndPoint = settings.MulticastEndpoint };
            packet["HOST"] = settings.MulticastEndpoint.ToString();
            packet["CACHE-CONTROL"] = MaxAge(settings);
            AddDeviceHeaders(packet, settings, webServerEndpoint);
            packet["NT"] = settings.SearchTarget;
            // Any notification type other than Leave is sent as ssdp:alive.
            packet["NTS"] = notificationType == NotificationType.Leave ? "ssdp:byebye" : "ssdp:alive";
            packet["USN"] = UniqueServiceName(settings);
            AddExtraHeaders(packet, settings);
            return packet;
        }

        public string TryGetHeaderValue(string name)
        {
            return this[name];
        }

        public bool ContainsHeader(string name)
        {
            // Unlike TryGetHeaderValue, this tells a header with an empty value from a missing
            // one.
            return IndexOf(name) >= 0;
        }

        public byte[] ConvertToBytePacket()
        {
            var text = new StringBuilder(StartLine).Append("\r\n");
            foreach (var header in headers)
            {
                text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }

            // The extra CRLF ends the header block; an SSDP packet has no body after it.
            return SsdpConstants.SsdpEncoding.GetBytes(text.Append("\r\n").ToString());
        }

        private static string MaxAge(SsdpServerSettings settings)
        {
            // Cut to whole seconds: a cache time of 1800.7 s gives "max-age=1800".
            return "max-age=" + ((int)settings.CacheTime.TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }

        private static void AddDeviceHeaders(SsdpPacket packet, SsdpServerSettings settings, IPEndPoint webServerEndpoint)
        {
            packet["LOCATION"] = "http://" + webServerEndpoint + SsdpConstants.DescriptionPath;
            IPEndPoint externalEndpoint;
            // EXTERNALLOCATION is added only when the external configurations map this web
            // server's address to an endpoint.
            if (settings.ExternalConfigurations != null && settings.ExternalConfigurations.TryGetValue(webServerEndpoint.Address, out externalEndpoint))
            {
                packet["EXTERNALLOCATION"] = "http://" + externalEndpoint + SsdpConstants.DescriptionPath;
            }

            packet["SERVER"] = Environment.OSVersion.Platform + "/" + Environment.OSVersion.Version + " UPnP/1.0 " + settings.ProductName + "/" + settings.ProductVersion;
        }

        private static void AddExtraHeaders(SsdpPacket packet, SsdpServerSettings settings)
        {
            if (settings.ExtraHeaders != null)
            {
                foreach (var header in settings.ExtraHeaders)
                {
                    packet[header.Key] = header.Value;
                }
            }
        }

        /// <summary>"uuid:...::search target", the device's UDN from its description joined to the target.</summary>
        private static string UniqueServiceName(SsdpServerSettings settings)
        {
            // Takes the first UDN element anywhere in the description; with no description or no
            // UDN the result is null, and the USN becomes "::" plus the target.
            var udn = settings.DeviceDescription?.Descendants(XmlNodeNames.UniqueDeviceName).FirstOrDefault()?.Value;
            return udn + "::" + settings.SearchTarget;
        }

        private int IndexOf(string name)
        {
            // A linear scan with ordinal, case-blind comparison; -1 when no header has the name.
            return headers.FindIndex(header => string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
