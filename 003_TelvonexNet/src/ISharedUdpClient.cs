namespace Telvonex.Net
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// A UDP socket that may be shared by several users; disposing it releases the socket. Receive
    /// blocks the calling thread, so it should run on a dedicated task.
    /// </summary>
    public interface ISharedUdpClient : IDisposable
    {
        /// <summary>
        /// Gets the bound local endpoint.
        /// </summary>
        /// <value>
        /// Bound local endpoint.
        /// </value>
        IPEndPoint LocalIPEndpoint { get; }

        /// <summary>
        /// Waits for a datagram on this endpoint.
        /// The current thread will block until data arrives when calling this method.
        /// If the creator of this instance wishes to perform other things without blocking,
        /// the method should be called from inside an clyclic task.
        /// </summary>
        UdpReceivedData Receive();

        /// <summary>
        /// Joins the multicast group with a given address.
        /// </summary>
        /// <param name="multicastAddress">The multicast address.</param>
        /// <param name="timeToLive">The time to live for which multicast packets will be active</param>
        /// <exception cref="System.Net.Sockets.SocketException">Generic socket exception.</exception>
        void JoinMulticastGroup(IPAddress multicastAddress, int timeToLive);

        /// <summary>
        /// Joins the multicast group with a given address.
        /// </summary>
        /// <param name="multicastAddress">The multicast address.</param>
        /// <param name="localAddress">An address from a local <see cref="NetworkInterface"/> which will be used to make a join request for the multicast group</param>
        /// <param name="timeToLive">The time to live for which multicast packets will be active</param>
        /// <exception cref="System.Net.Sockets.SocketException">Generic socket exception.</exception>
        void JoinMulticastGroup(IPAddress multicastAddress, IPAddress localAddress, int timeToLive);

        /// <summary>
        /// Stops listening for UDP multicast packets on the specified multicast address.
        /// </summary>
        /// <param name="multicastAddress">The multicast address.</param>
        /// <exception cref="System.Net.Sockets.SocketException">Generic socket exception.</exception>
        void DropMulticastGroup(IPAddress multicastAddress);

        /// <summary>
        /// Sets the hop limit for outgoing multicast datagrams; JoinMulticastGroup also takes its
        /// own time to live.
        /// </summary>
        void SetIPMulticastTimeToLive(int ipMulticastTimeToLive);

        /// <summary>
        /// Sends the specified datagram.
        /// </summary>
        /// <param name="datagram">The datagram.</param>
        /// <param name="numberOfBytes">The number bytes.</param>
        /// <param name="endpoint">The endpoint.</param>
        int Send(byte[] datagram, int numberOfBytes, IPEndPoint endpoint);
    }
}
