using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Net.Ssdp.Private.Common;

namespace Telvonex.Net.Ssdp.Private.Server
{
    /// <summary>
    /// Configuration for usage with SsdpServer.
    /// <see cref="ISsdpServer"/>
    /// </summary>
    internal class SsdpServerSettings
    {
        public SsdpServerSettings(
            int webServerPort, 
            IEnumerable<UnicastIPAddressInformation> ipAddresses,
            IDictionary<IPAddress, IPEndPoint> externalConfigurations, 
            string searchTarget, 
            int packetTimeToLive,
            TimeSpan cacheTime,
            string productName, 
            string productVersion, 
            XDocument deviceDescription,
            IDictionary<string, string> extraHeaders,
            IPEndPoint multicastEndpoint)
        {
            WebServerPort = webServerPort;
            IPAddresses = ipAddresses;
            ExternalConfigurations = externalConfigurations;
            SearchTarget = searchTarget;
            PacketTimeToLive = packetTimeToLive;
            CacheTime = cacheTime;
            ProductName = productName;
            ProductVersion = productVersion;
            DeviceDescription = deviceDescription;
            ExtraHeaders = extraHeaders;
            // A null endpoint falls back to the standard SSDP multicast endpoint, so this property
            // is never null after construction.
            this.MulticastEndpoint = multicastEndpoint ?? SsdpConstants.SsdpMulticastEndpoint();
        }

        public SsdpServerSettings(
            int webServerPort,
            IEnumerable<UnicastIPAddressInformation> ipAddresses,
            IDictionary<IPAddress, IPEndPoint> externalConfigurations,
            string searchTarget,
            int packetTimeToLive,
            TimeSpan cacheTime,
            string productName,
            string productVersion,
            XDocument deviceDescription,
            IDictionary<string, string> extraHeaders,
            IPEndPoint multicastEndpoint,
            Func<System.Net.HttpListenerRequest, string, string> preprocessPage)
            :this(webServerPort, ipAddresses, externalConfigurations,
            searchTarget, packetTimeToLive, cacheTime, productName, productVersion, 
            deviceDescription, extraHeaders, multicastEndpoint)
        {
            // Set only through this overload; with the other constructor it stays null.
            PagePreprocessor = preprocessPage;
        }

        /// <summary>
        /// Port used by web server component of this SSDP server.
        /// </summary>
        public int WebServerPort
        {
            get; set;
        }

        /// <summary>
        /// List of local ip addresses which this device is using.
        /// </summary>
        public IEnumerable<UnicastIPAddressInformation> IPAddresses
        {
            get; set;
        }

        /// <summary>
        /// Maching table between ip-addresses in IpAddreses and public adresses which should be 
        /// advertised to clients. Used when using NAT.
        /// </summary>
        public IDictionary<IPAddress, IPEndPoint> ExternalConfigurations
        {
            // May be null, for example when created by SsdpServerFactory.
            get;
            set;
        }

        /// <summary>
        /// The search target which will be searched for
        /// /// All = ssdp:all
        /// Uuid device = uuid:&lt;UUID&gt;
        /// Urn:schemas-upnp-org:device:deviceType:ver
        /// Urn:schemas-upnp-org:service:serviceType:ver
        /// Urn:domain-name:device:deviceType:ver
        /// Urn:domain-name:service:serviceType:ver
        /// </summary>
        public string SearchTarget
        {
            get; set;
        }

        /// <summary>
        /// Packet time to live of search and notify packets.
        /// </summary>
        public int PacketTimeToLive
        {
            get; set;
        }

        /// <summary>
        /// Amount of time which this SSDP server can be accesed before it is considered 
        /// as unreacheble. This time must be equal or larger than 1800 seconds
        /// </summary>
        public TimeSpan CacheTime
        {
            get; set;
        }

        /// <summary>
        /// Name of product, defined by device.
        /// </summary>
        public string ProductName
        {
            get; set;
        }

        /// <summary>
        /// Version of product, defined by device.
        /// </summary>
        public string ProductVersion
        {
            get; set;
        }

        /// <summary>
        /// XML description information about this device.
        /// </summary>
        public XDocument DeviceDescription
        {
            get; set;
        }

        /// <summary>
        /// May be null; the factory passes null.
        /// </summary>
        public IDictionary<string, string> ExtraHeaders
        {
            get;
            set;
        }
        
        public IPEndPoint MulticastEndpoint
        {
            get;
            private set;
        }

        public Func<System.Net.HttpListenerRequest, string, string> PagePreprocessor
        {
            get;
            private set;
        }
    }
}
