/*
 * Carries a parsed SSDP packet together with how it reached this host. Both values are set once in
 * the constructor and are read-only after that.
 */
using System;

namespace Telvonex.Net.Ssdp.Private.Common
{
    internal class SsdpPacketReceivedEventArgs : EventArgs
    {
        public SsdpPacketReceivedEventArgs(SsdpPacket receivedPacket, SsdpDeviceConnectionInfo connectionInfo)
        {
            ReceivedPacket = receivedPacket;
            ConnectionInfo = connectionInfo;
        }

        public SsdpPacket ReceivedPacket { get; private set; }

        public SsdpDeviceConnectionInfo ConnectionInfo { get; private set; }
    }
}
