/*
 * Pairs a passive SSDP client with the local address it listens on and that address's last seen
 * interface status, which starts as Up; the passive search client swaps the client and updates the
 * status on network changes.
 */
using System.Net.NetworkInformation;
using Telvonex.Net.Ssdp.Private.Common;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal class SsdpClientAndStatus
    {
        public SsdpClientAndStatus(ISsdpClient ssdpClient, UnicastIPAddressInformation localEndpoint)
        {
            SsdpClient = ssdpClient;
            LocalEndpoint = localEndpoint;
            LastKnownOperationalStatus = OperationalStatus.Up;
        }

        public ISsdpClient SsdpClient { get; set; }
        public UnicastIPAddressInformation LocalEndpoint { get; set; }
        public OperationalStatus LastKnownOperationalStatus { get; set; }
    }
}
