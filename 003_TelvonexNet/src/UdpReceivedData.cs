using System.Net;

namespace Telvonex.Net
{
    /// <summary>
    /// One datagram and the endpoint it came from.
    /// </summary>
    public class UdpReceivedData
    {
        public UdpReceivedData(byte[] receivedData, IPEndPoint remoteSender)
        {
            ReceivedData = receivedData;
            RemoteSender = remoteSender;
        }

        public byte[] ReceivedData { get; private set; }

        public IPEndPoint RemoteSender { get; private set; }
    }
}
