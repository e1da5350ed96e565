using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Telvonex.Net.Ssdp.Private.Common
{
    internal interface ISsdpClientFactory
    {
        /// <summary>Clients on a free port of each address, receiving search responses.</summary>
        IEnumerable<ISsdpClient> CreateActiveClients(IEnumerable<UnicastIPAddressInformation> addresses);

        /// <summary>A client on the port, receiving announcements; null if the port cannot be had.</summary>
        ISsdpClient TryCreatePassiveClient(UnicastIPAddressInformation address, int port);

        /// <summary>Clients on the port of each address, receiving searches.</summary>
        IEnumerable<ISsdpClient> CreateServerClients(IEnumerable<UnicastIPAddressInformation> addresses, int port);
    }
}
