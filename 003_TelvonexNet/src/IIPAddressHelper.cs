namespace Telvonex.Net
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Interface with useful IP address-related functions.
    /// </summary>
    public interface IIPAddressHelper
    {
        /// <summary>
        /// Checks if the IP address is link local (APIPA) i.e is on the form "169.254.x.y"
        /// </summary>
        /// <param name="address">The address to be checked</param>
        bool IsLinkLocal(IPAddress address);

        /// <summary>
        /// Checks if the string is a valid IP address.
        /// </summary>
        /// <param name="address">A string address to check</param>
        bool IsIpAddress(string address);

        /// <summary>
        /// Checks if the string is a valid link local IP address.
        /// </summary>
        /// <param name="address">A string address to check</param>
        bool IsLinkLocalIpAddress(string address);

        /// <summary>
        /// Gets all the addresses that are operational on the local machine.
        /// </summary>
        IEnumerable<UnicastIPAddressInformation> LocalOperationalIpV4Addresses();

        /// <summary>
        /// Gets all the addresses that exist on the the local machine.
        /// </summary>
        IEnumerable<UnicastIPAddressInformation> LocalIpV4Addresses();

        /// <summary>
        /// Gets the operational status of an IP-address.
        /// </summary>
        OperationalStatus GetStatusForLocalEndpoint(UnicastIPAddressInformation localEndpoint);

        /// <summary>
        /// Get all IPv4 interfaces on the local machine that
        /// are operational and have associated unicast addresses.
        /// </summary>
        IEnumerable<NetworkInterfaceWithAddresses> LocalOperationalInterfacesWithIpV4Addresses();

        /// <summary>
        /// Gets the interface id:s for all local operational network
        /// interfaces.
        /// </summary>
        IEnumerable<string> LocalOperationalInterfaceIds();
    }
}
