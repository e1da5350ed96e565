namespace Telvonex.Net.Ssdp
{
    using System;

    /// <summary>
    /// A device as one SSDP packet (announcement or search response) describes it.
    /// </summary>
    public class SsdpDevice
    {
        public SsdpDevice(TimeSpan cacheMaxAge, string server, string searchTarget, string uniqueServiceName, DateTime? date, DateTime received, SsdpConnectionDataHandler connectionHandler, NotificationType notificationType)
        {
            CacheMaxAge = cacheMaxAge;
            Server = server;
            SearchTarget = searchTarget;
            UniqueServiceName = uniqueServiceName;
            Date = date;
            Received = received;
            ConnectionHandler = connectionHandler;
            NotificationType = notificationType;
        }

        /// <summary>How long the device may be taken to be there after this packet (CACHE-CONTROL max-age).</summary>
        public TimeSpan CacheMaxAge { get; private set; }

        public string Server { get; private set; }

        public string SearchTarget { get; private set; }

        /// <summary>The USN, which names the device and service.</summary>
        public string UniqueServiceName { get; private set; }

        /// <summary>The DATE the packet gave, if any.</summary>
        public DateTime? Date { get; private set; }

        /// <summary>When the packet arrived (UTC).</summary>
        public DateTime Received { get; private set; }

        public SsdpConnectionDataHandler ConnectionHandler { get; private set; }

        public NotificationType NotificationType { get; private set; }
    }
}
