using System;
using System.Net;
using System.Net.Sockets;

namespace Telvonex.Net
{
    /// <summary>
    /// A UDP socket whose port other sockets may bind too (SSDP's 1900 is shared by the server,
    /// the passive search and other programs).
    /// </summary>
    internal class SharedUdpClient : ISharedUdpClient
    {
        private readonly UdpClient udpClient;

        /// <summary>
        /// Binds to the local endpoint. A socket that must receive multicast is bound to any
        /// address where the system is Unix, which gives a socket bound to a unicast address
        /// only the datagrams sent to that address; LocalIPEndpoint still names the given address,
        /// which selects the interface for multicast.
        /// </summary>
        public SharedUdpClient(IPEndPoint localEndpoint, bool receivesMulticast)
        {
            udpClient = new UdpClient(AddressFamily.InterNetwork);
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            var bindAddress = receivesMulticast && Environment.OSVersion.Platform == PlatformID.Unix ? IPAddress.Any : localEndpoint.Address;
            udpClient.Client.Bind(new IPEndPoint(bindAddress, localEndpoint.Port));
            // Multicast goes out on the interface of the local address.
            udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, localEndpoint.Address.GetAddressBytes());
            LocalIPEndpoint = new IPEndPoint(localEndpoint.Address, ((IPEndPoint)udpClient.Client.LocalEndPoint).Port);
        }

        public IPEndPoint LocalIPEndpoint { get; private set; }

        public UdpReceivedData Receive()
        {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            var data = udpClient.Receive(ref remote);
            return new UdpReceivedData(data, remote);
        }

        public void JoinMulticastGroup(IPAddress multicastAddress, int timeToLive)
        {
            udpClient.JoinMulticastGroup(multicastAddress, timeToLive);
        }

        public void JoinMulticastGroup(IPAddress multicastAddress, IPAddress localAddress, int timeToLive)
        {
            udpClient.JoinMulticastGroup(multicastAddress, localAddress);
            SetIPMulticastTimeToLive(timeToLive);
        }

        public void DropMulticastGroup(IPAddress multicastAddress)
        {
            udpClient.DropMulticastGroup(multicastAddress);
        }

        public void SetIPMulticastTimeToLive(int ipMulticastTimeToLive)
        {
            udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ipMulticastTimeToLive);
        }

        public int Send(byte[] datagram, int numberOfBytes, IPEndPoint endpoint)
        {
            return udpClient.Send(datagram, numberOfBytes, endpoint);
        }

        public void Dispose()
        {
            udpClient.Close();
        }
    }
}
