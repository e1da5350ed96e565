/*
 * Pairs an interface id string with its unicast address entries. The sequence is stored as passed,
 * not copied, so a lazy query runs again on each enumeration.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Telvonex.Net
{
    public class NetworkInterfaceWithAddresses
    {
        public NetworkInterfaceWithAddresses(string id, IEnumerable<UnicastIPAddressInformation> addresses)
        {
            Addresses = addresses;
            Id = id;
        }

        public string Id { get; private set; }
        public IEnumerable<UnicastIPAddressInformation> Addresses { get; private set; }
    }
}
