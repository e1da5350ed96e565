namespace Telvonex.Net.Ssdp.Private.Common
{
    internal enum SsdpPacketType
    {
        /// <summary>NOTIFY, a device's announcement.</summary>
        Notify,

        /// <summary>M-SEARCH.</summary>
        Search,

        /// <summary>HTTP/1.1 200 OK, the answer to a search.</summary>
        SearchResponse
    }
}
