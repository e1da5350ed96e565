/*
 * Builds server settings from a web port, local addresses, a search target and a device
 * description, and fills the rest with fixed values. It then passes them to the injected provider,
 * which creates the actual server.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Telvonex.Net.Ssdp.Private.Common;

namespace Telvonex.Net.Ssdp.Private.Server
{
    internal class SsdpServerFactory : ISsdpServerFactory
    {
        private const string SsdpProductName = "Telvonex Communications Server";
        private const string SsdpProductVersion = "1.0";
        private readonly Func<SsdpServerSettings, ISsdpServer> ssdpServerProvider;

        public SsdpServerFactory(Func<SsdpServerSettings, ISsdpServer> ssdpServerProvider)
        {
            this.ssdpServerProvider = ssdpServerProvider;
        }

        public ISsdpServer CreateServer(
            int webServerPort,
			IEnumerable<UnicastIPAddressInformation> addresses,
			string searchTarget,
			XDocument serverDescription)
        {
            // No external address mappings and no extra headers, a packet time to live of 6, the
            // shared SSDP cache time and the standard SSDP multicast endpoint.
            var serverSettings = new SsdpServerSettings(
                webServerPort,
                addresses,
                null,
                searchTarget,
                packetTimeToLive: 6,
                cacheTime: SsdpConstants.SsdpCacheTime,
				productName: SsdpProductName,
				productVersion: SsdpProductVersion,
                deviceDescription: serverDescription,
                extraHeaders: null,
                multicastEndpoint: SsdpConstants.SsdpMulticastEndpoint());

            return ssdpServerProvider(serverSettings);
        }
    }
}
