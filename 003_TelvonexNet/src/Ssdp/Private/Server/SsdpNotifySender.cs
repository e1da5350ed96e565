/*
 * Keeps the server's device announced through every client. Starting sets each client's multicast
 * TTL, sends ssdp:alive and arms a one-shot timer whose callback repeats that send and re-arms it.
 * syncRoot guards isSending and the timer: a callback that runs after a stop or dispose finds
 * isSending false and returns without re-arming. Stopping disarms the timer and sends ssdp:byebye.
 * A socket failure on one client is logged and does not keep the other clients from sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Telvonex.Net.Ssdp.Private.Common;
using Telvonex.Core.Logging;

namespace Telvonex.Net.Ssdp.Private.Server
{
    /// <summary>
    /// Sends ssdp:alive through every client when started and again at a random time between a
    /// quarter and a half of the cache time, so the announcement never expires; ssdp:byebye when
    /// stopped.
    /// </summary>
    internal class SsdpNotifySender : ISsdpNotifySender
    {
        private readonly SsdpServerSettings serverSettings;
        private readonly IList<ISsdpClient> clients;
        private readonly Random randomGenerator;
        private readonly Timer timer;
        private readonly object syncRoot = new object();
        private bool isSending;

        public SsdpNotifySender(SsdpServerParameters serverParameters)
        {
            serverSettings = serverParameters.ServerSettings;
            // The clients are copied once here; later changes to the parameters' sequence are not
            // seen.
            clients = serverParameters.Clients.ToList();
            randomGenerator = serverParameters.RandomGenerator;
            // This constructor leaves the timer unarmed; it first fires after SendAlive calls
            // Change.
            timer = new Timer(state => SendAlive());
        }

        public void StartSendingNotifyPackets()
        {
            lock (syncRoot)
            {
                isSending = true;
            }

            foreach (var client in clients)
            {
                try
                {
                    // A failure here is only logged, and the announcement below is still sent
                    // through that client.
                    client.SetIPMulticastTimeToLive(serverSettings.PacketTimeToLive);
                }
                catch (SocketException e)
                {
                    Log.Warn("Could not set the time to live on {0}: {1}", client.LocalIPEndpoint, e.Message);
                }
            }

            // Sends the first announcement at once and arms the timer for the next one.
            SendAlive();
        }

        public void StopNotifySendingAndSendByeByePacket()
        {
            lock (syncRoot)
            {
                isSending = false;
                // Disarmed before the byebye so that no scheduled alive follows it.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            Send(NotificationType.Leave);
        }

        public void ForceSendNotify()
        {
            SendAlive();
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                isSending = false;
                // Dispose sends no byebye; call StopNotifySendingAndSendByeByePacket first for
                // that.
                timer.Dispose();
            }
        }

        private void SendAlive()
        {
            lock (syncRoot)
            {
                if (!isSending)
                {
                    return;
                }

                // A quarter of the cache time times 1 plus a random value in [0, 1): for 1800 s,
                // from 450 s to just under 900 s, e.g. 675 s when the random value is 0.5.
                var delay = TimeSpan.FromTicks((long)(serverSettings.CacheTime.Ticks / 4 * (1 + randomGenerator.NextDouble())));
                // An infinite period makes each firing a single one, re-armed by the next
                // SendAlive.
                timer.Change(delay, Timeout.InfiniteTimeSpan);
            }

            Send(NotificationType.Announce);
        }

        private void Send(NotificationType notificationType)
        {
            foreach (var client in clients)
            {
                try
                {
                    // LOCATION uses the client's own local address with the configured web server
                    // port, so each interface announces an address reachable on it.
                    var webServerEndpoint = new IPEndPoint(client.LocalIPEndpoint.Address, serverSettings.WebServerPort);
                    client.SendPacket(SsdpPacket.CreateNotifyPacket(serverSettings, webServerEndpoint, notificationType));
                }
                catch (SocketException e)
                {
                    Log.Warn("Failed to send {0} via {1}: {2}", notificationType, client.LocalIPEndpoint, e.Message);
                }
                catch (ObjectDisposedException e)
                {
                    // Disposed clients are logged at info level rather than as a warning.
                    Log.Info("Failed to send {0}, probably stopping: {1}", notificationType, e.Message);
                }
            }
        }
    }
}
