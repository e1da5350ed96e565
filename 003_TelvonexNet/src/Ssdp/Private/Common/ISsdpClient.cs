using System;
using System.Net;

namespace Telvonex.Net.Ssdp.Private.Common
{
    /// <summary>
    /// Sends SSDP packets from one local address and raises each received packet of its type.
    /// </summary>
    internal interface ISsdpClient : IDisposable
    {
        IPEndPoint LocalIPEndpoint { get; }

        event EventHandler<SsdpPacketReceivedEventArgs> PacketReceived;

        void StartReceivingPackets();

        void SendPacket(SsdpPacket packet);

        void JoinMulticastGroup(int searchPacketsTimeToLive, IPAddress multicastAddress);

        void DropMulticastGroup(IPAddress multicastAddress);

        void SetIPMulticastTimeToLive(int searchPacketsTimeToLive);
    }
}
