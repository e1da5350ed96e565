/*
 * Builds SSDP clients on shared UDP sockets for three roles, each receiving one packet type:
 * active clients on a port the system chooses, and a passive client and server clients on a given
 * port that also receive multicast.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Telvonex.Core.Logging;

namespace Telvonex.Net.Ssdp.Private.Common
{
    internal class SsdpClientFactory : ISsdpClientFactory
    {
        public IEnumerable<ISsdpClient> CreateActiveClients(IEnumerable<UnicastIPAddressInformation> addresses)
        {
            // ToList opens every socket now rather than on enumeration; port 0 lets the system
            // pick a port for each address.
            return addresses.Select(address => Create(address, 0, false, SsdpPacketType.SearchResponse)).ToList();
        }

        public ISsdpClient TryCreatePassiveClient(UnicastIPAddressInformation address, int port)
        {
            try
            {
                // A socket error becomes a logged warning and null here, while the other two
                // methods let it propagate.
                return Create(address, port, true, SsdpPacketType.Notify);
            }
            catch (SocketException e)
            {
                Log.Warn("Cannot listen on {0}:{1}: {2}", address.Address, port, e.Message);
                return null;
            }
        }

        public IEnumerable<ISsdpClient> CreateServerClients(IEnumerable<UnicastIPAddressInformation> addresses, int port)
        {
            return addresses.Select(address => Create(address, port, true, SsdpPacketType.Search)).ToList();
        }

        private static ISsdpClient Create(UnicastIPAddressInformation address, int port, bool receivesMulticast, SsdpPacketType receivePacketType)
        {
            var udpClient = new SharedUdpClient(new IPEndPoint(address.Address, port), receivesMulticast);
            return new SsdpClient(udpClient, address.IPv4Mask, receivePacketType);
        }
    }
}
