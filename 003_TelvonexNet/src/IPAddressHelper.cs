/*
 * Reports on the machine's network interfaces and classifies IP address text. The public queries
 * go through two private helpers. GetLocalIp4Addresses takes a filter predicate and gathers the
 * IPv4 unicast addresses of the interfaces that match it. GetAllOperationalInterfaces applies a
 * fixed filter (not receive-only, status Up, neither loopback nor tunnel) and feeds the
 * interface-level queries. Each call reads the interface list from the system again, so no state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Telvonex.Net
{
    /// <summary>
    /// This class can be instanciated to access IPAddressHelper methods.
    /// </summary>
    public class IPAddressHelper : IIPAddressHelper
    {
        public static readonly IPAddress LinkLocalSubnet = IPAddress.Parse("255.255.0.0");
        public const string LinkLocalIPStart = "169.254.";
        public bool IsLinkLocal(IPAddress address)
        {
            return address.IsIPv6LinkLocal || address.ToString().StartsWith(LinkLocalIPStart, StringComparison.Ordinal);
        }

        public bool IsIpAddress(string address)
        {
            IPAddress ipAddress;
            return IPAddress.TryParse(address, out ipAddress);
        }

        public bool IsLinkLocalIpAddress(string address)
        {
            // The && short-circuits, so Parse only runs on text that TryParse already accepted;
            // null or malformed text gives false instead of throwing.
            return IsIpAddress(address) && IsLinkLocal(IPAddress.Parse(address));
        }

        /// <summary>
        /// Builds the mask one octet at a time: each full eight bits becomes 255 and the remainder
        /// fills the top bits of the next octet. For 20 this gives 255, 255, then 128+64+32+16 =
        /// 240, then 0, so 255.255.240.0. Zero or negative input gives 0.0.0.0.
        /// </summary>
        public static string CidrToNetmask(int cidr)
        {
            string[] subnetParts = new string[4];

            for (int i = 0; i < 4; i++)
            {
                // The test is strictly greater than 8, so a remainder of exactly 8 falls to the
                // else branch. That branch sums all eight bits to 255 and leaves cidr at 0 for the
                // later octets.
                if (cidr > 8)
                {
                    subnetParts[i] = "255";
                    cidr -= 8;
                }
                else
                {
                    int subnet = 0;
                    int exponent = 7;
                    for (; cidr > 0; cidr--)
                    {
                        // Bits are added from the highest (2^7 = 128) downward, so a remainder of
                        // 3 yields 128+64+32 = 224.
                        subnet += (int)Math.Pow(2, exponent);
                        exponent--;
                    }

                    subnetParts[i] = subnet.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return subnetParts[0] + "." + subnetParts[1] + "." + subnetParts[2] + "." + subnetParts[3];
        }

        /// <summary>
        /// Returns a list with all IPv4 addresses for local network interfaces. This list will only contain addresses from
        /// interfaces that are currently running.
        /// </summary>
        public IEnumerable<UnicastIPAddressInformation> LocalOperationalIpV4Addresses()
        {
            // Same four conditions as the filter in GetAllOperationalInterfaces, written out
            // separately; changing one does not change the other.
            return GetLocalIp4Addresses(card => !card.IsReceiveOnly
                                                        && card.OperationalStatus == OperationalStatus.Up
                                                        && card.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                        && card.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }

        /// <summary>
        /// Returns a list with all IPv4 addresses for local network interfaces.
        /// </summary>
        public IEnumerable<UnicastIPAddressInformation> LocalIpV4Addresses()
        {
            // Unlike LocalOperationalIpV4Addresses this has no OperationalStatus.Up test, so
            // addresses on interfaces that are down are included.
            return GetLocalIp4Addresses(card => !card.IsReceiveOnly
                                                        && card.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                        && card.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }

        /// <summary>
        /// Returns the operational status of the interface that holds the given address, or Unknown if no interface holds it.
        /// </summary>
        public OperationalStatus GetStatusForLocalEndpoint(UnicastIPAddressInformation localEndpoint)
        {
            // Returns the status of the first interface found holding an equal address; a later
            // interface with the same address is never reached.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = networkInterface.GetIPProperties();
                if(properties != null)
                {
                    foreach (var unicast in properties.UnicastAddresses)
                    {

                        if (unicast.Address.Equals(localEndpoint.Address))
                        {
                            return networkInterface.OperationalStatus;
                        }

                    }
                }
            }
            
            return OperationalStatus.Unknown;
        }

        /// <summary>
        /// Returns the interface Ids and all the local unicast IpV4 addresses they use.
        /// </summary>
        public IEnumerable<NetworkInterfaceWithAddresses> LocalOperationalInterfacesWithIpV4Addresses()
        {
            var allOperationalInterfaces = GetAllOperationalInterfaces();
            IList<NetworkInterfaceWithAddresses> interfacesWithAddresses = new List<NetworkInterfaceWithAddresses>();
            foreach (var networkInterface in allOperationalInterfaces)
            {
                var properties = networkInterface.GetIPProperties();
                if (properties == null)
                {
                    continue;
                }

                var interfaceAddresses = 
                    properties.UnicastAddresses
                        .Where(unicast => unicast.Address.AddressFamily != AddressFamily.InterNetworkV6)
                        .Where(unicast => !unicast.Address.Equals(IPAddress.Loopback))
                        .ToList();

                // Interfaces left with no IPv4 address are omitted, so the result can be empty
                // even when interfaces are up.
                if (interfaceAddresses.Any())
                {
                    interfacesWithAddresses.Add(new NetworkInterfaceWithAddresses(networkInterface.Id, interfaceAddresses));
                }
            }

            return interfacesWithAddresses;
        }

        /// <summary>
        /// Returns all local interfaces that are operational; i.e. they can communicate with external devices, etc.
        /// </summary>
        public IEnumerable<string> LocalOperationalInterfaceIds()
        {
            // ToList takes a snapshot, so the caller gets a fixed list instead of the filter
            // running again on each enumeration.
            return GetAllOperationalInterfaces().Select(networkInterface => networkInterface.Id).ToList();
        }

        /// <summary>
        /// Returns the local unicast IpV4 addresses from interfaces that match the provided filter.
        /// </summary>
        private static IEnumerable<UnicastIPAddressInformation> GetLocalIp4Addresses(Predicate<NetworkInterface> filter)
        {
            NetworkInterface[] cardsOnComputer = NetworkInterface.GetAllNetworkInterfaces();
            //IP v4 only
            var addressList = new List<UnicastIPAddressInformation>();
            foreach (NetworkInterface card in
                cardsOnComputer.Where(card => filter(card)))
            {
                var properties = card.GetIPProperties();
                if (properties == null)
                {
                    continue;
                }
                foreach (var unicast in properties.UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily != AddressFamily.InterNetworkV6 && !unicast.Address.Equals(IPAddress.Loopback))
                    {
                        addressList.Add(unicast);
                    }
                }
            }

            return addressList;
        }

        private static IEnumerable<NetworkInterface> GetAllOperationalInterfaces()
        {
            Predicate<NetworkInterface> operationalFilter = card => !card.IsReceiveOnly
                                                                    && card.OperationalStatus == OperationalStatus.Up
                                                                    && card.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                                    && card.NetworkInterfaceType != NetworkInterfaceType.Tunnel;

            NetworkInterface[] cardsOnComputer = NetworkInterface.GetAllNetworkInterfaces();
            // The interface array is read at this call, but the filter runs lazily as the caller
            // enumerates the result.
            return cardsOnComputer.Where(card => operationalFilter(card));
        }
    }
}
