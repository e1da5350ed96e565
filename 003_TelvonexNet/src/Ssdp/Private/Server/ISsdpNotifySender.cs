using System;

namespace Telvonex.Net.Ssdp.Private.Server
{
    /// <summary>
    /// Announces the server's device to the multicast group, now and at intervals, and its leaving.
    /// </summary>
    internal interface ISsdpNotifySender : IDisposable
    {
        void StartSendingNotifyPackets();

        void StopNotifySendingAndSendByeByePacket();

        /// <summary>Announces at once, as when the device changed.</summary>
        void ForceSendNotify();
    }
}
