using System;
using System.Net;
using System.Text;

namespace Telvonex.Net.Ssdp.Private.Common
{
    internal static class SsdpConstants
    {
        public const string DateTimeFormat = "r";

        /// <summary>Where the SSDP server's web server serves the device description.</summary>
        public const string DescriptionPath = "/rootdesc1.xml";

        public static readonly Encoding SsdpEncoding = Encoding.UTF8;

        /// <summary>UPnP asks for at least 1800 seconds.</summary>
        public static readonly TimeSpan SsdpCacheTime = TimeSpan.FromSeconds(1800);

        public static IPEndPoint SsdpMulticastEndpoint()
        {
            return new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
        }
    }
}
