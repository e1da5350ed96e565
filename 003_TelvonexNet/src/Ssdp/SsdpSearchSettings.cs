namespace Telvonex.Net.Ssdp
{
    using System.Net;

    /// <summary>
    /// What an SSDP search looks for and where it sends its packets.
    /// </summary>
    public class SsdpSearchSettings
    {
        public SsdpSearchSettings(string serviceType, int? timeOutInSeconds, int searchHopCount, IPEndPoint ipEndPoint, string extraHeader = null)
        {
            SearchTarget = serviceType;
            TimeOutInSeconds = timeOutInSeconds;
            SearchPacketsTimeToLive = searchHopCount;
            MulticastIPEndpoint = ipEndPoint;
            ExtraHeader = extraHeader;
        }

        /// <summary>The search target (ST) of searches and the notification type (NT) that announcements must have; null takes all.</summary>
        public string SearchTarget { get; private set; }

        /// <summary>The longest time devices may wait before answering a search (MX); null leaves it to the searcher.</summary>
        public int? TimeOutInSeconds { get; private set; }

        public int SearchPacketsTimeToLive { get; private set; }

        public IPEndPoint MulticastIPEndpoint { get; private set; }

        /// <summary>A header that packets must carry to be taken; null takes all.</summary>
        public string ExtraHeader { get; private set; }
    }
}
