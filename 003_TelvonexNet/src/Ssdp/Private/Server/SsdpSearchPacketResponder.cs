using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Telvonex.Net.Ssdp.Private.Common;
using CA.Core.Timers;
using Telvonex.Core.Logging;

namespace Telvonex.Net.Ssdp.Private.Server
{
    /// <summary>
    /// Handles incoming M-SEARCH packets and sends responses for valid ones
    /// </summary>
    internal class SsdpSearchPacketResponder : ISsdpSearchPacketResponder
    {
        /// <summary>
        /// Multicast TTL given when joining the group for search traffic; this is separate from the
        /// settings' PacketTimeToLive.
        /// </summary>
        private const int SearchPacketTimeToLive = 50;
        /// <summary>
        /// Upper bound in seconds on the random response delay. It is also used when the MX header
        /// cannot be parsed, so a bad MX gets the longest allowed spread instead of an immediate
        /// reply.
        /// </summary>
        private const int MaxResponseTimeAllowed = 5;

        private readonly Random randomGenerator;
        /// <summary>
        /// The schedule used for sending M-SEARCH response packets. An element is scheduled with a delay, which is
        /// a random time from the max response time.
        /// </summary>
        private readonly IScheduler<SsdpPacket> responseSchedule;
        private readonly SsdpServerSettings serverSettings;
        private readonly IList<ISsdpClient> clients;

        public SsdpSearchPacketResponder(SsdpServerParameters serverParameters, IScheduler<SsdpPacket> responseSchedule)
        {
            this.responseSchedule = responseSchedule;
            serverSettings = serverParameters.ServerSettings;
            // Copied into a list so the clients are enumerated the same way on start, stop and
            // every response, even if the source sequence is lazy.
            clients = serverParameters.Clients.ToList();
            randomGenerator = serverParameters.RandomGenerator;
        }

        /// <summary>
        /// SSDP definition F.3.1 - A device shall listen for SSDP search requests on the
        ///    reserved multicast IP address 239.255.255.250 and port 1900
        /// </summary>
        public void StartListenAndRespond()
        {
            Log.Debug("Starts to listen and respond");
            // The sender thread must be running before any client receives, otherwise scheduled
            // responses would queue with nobody to send them.
            new Thread(SendResponseThread) { IsBackground = true }.Start();

            // A failure on one interface is logged and skipped so the remaining interfaces still
            // listen.
            foreach (var client in clients)
            {
                try
                {
                    Log.Debug("Start receive on: " + client.LocalIPEndpoint);
                    // Join happens before subscribing and receiving, so packets are only taken
                    // after this interface is in the multicast group.
                    client.JoinMulticastGroup(SearchPacketTimeToLive, serverSettings.MulticastEndpoint.Address);
                    client.PacketReceived += SearchPacketReceived;
                    client.StartReceivingPackets();
                }
                catch (SocketException e)
                {
                    Log.Warn("Could not start listening on address {0}", e);
                }
                catch (ObjectDisposedException e)
                {
                    Log.Warn("Could not start listening - client already closed {0}", e);
                }
            }
        }

        /// <summary>
        /// Stop the search packet responder. Will also close all sockets used for
        /// sending and receiving packets.
        /// </summary>
        public void StopListenAndRespond()
        {
            Log.Debug("Stop listening");
            foreach (var client in clients)
            {
                try
                {
                    // Each client drops the group on its own; an error is logged and the handler
                    // is still removed below.
                    client.DropMulticastGroup(serverSettings.MulticastEndpoint.Address);
                }
                catch (SocketException e)
                {
                    Log.Warn("Could not drop multicast group. {0}", e);
                }
                catch (ObjectDisposedException e)
                {
                    Log.Warn("Could not drop multicast group - client already closed {0}", e);
                }
                client.PacketReceived -= SearchPacketReceived;
            }
            // Stopping the schedule makes WaitForNextScheduledElement return null, which ends the
            // sender thread.
            responseSchedule.Stop();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the schedule is disposed here; the clients come from the server parameters and
            // are disposed by their owner.
            if (disposing && responseSchedule != null)
            {
                responseSchedule.Dispose();
            }
        }

        private void SearchPacketReceived(object sender, SsdpPacketReceivedEventArgs e)
        {
            // Packets whose search target does not match are dropped silently.
            if (SsdpPacketParser.SearchTargetMatches(e.ReceivedPacket, serverSettings.SearchTarget))
            {
                ScheduleSearchResponse(e.ReceivedPacket);
            }
        }

        /// <summary>
        /// Clamps MX into 0..MaxResponseTimeAllowed, then schedules the reply at a random point in
        /// that window. For example, MX 120 becomes 5 seconds, and MX -3 becomes 0, which means an
        /// immediate reply.
        /// </summary>
        private void ScheduleSearchResponse(SsdpPacket searchPacket)
        {
            int maxResponseTime;
            if (!int.TryParse(searchPacket["MX"], out maxResponseTime))
            {
                Log.Error("Could not parse the maximum time.");
                maxResponseTime = MaxResponseTimeAllowed;
            }
            else
            {
                //0 <= responseTime <= MaxResponseTimeAllowed
                maxResponseTime = Math.Max(0, maxResponseTime);
                maxResponseTime = Math.Min(maxResponseTime, MaxResponseTimeAllowed);
            }

            var maxResponseTimeThreshold = TimeSpan.FromSeconds(maxResponseTime);

            try
            {
                // A random delay spreads replies from many devices answering the same multicast
                // search.
                responseSchedule.ScheduleElement(RandomTime(maxResponseTimeThreshold), searchPacket);
            }
            catch (SchedulerStoppedException)
            {
                //Safeguard: A SchedulerStoppedException can occur while shutting down the server
                //and should therefore not be considered an error; just log it and go on.
                Log.Warn("Handled a SchedulerStoppedException. Ignored since the service is stopping.");
            }
        }

        private TimeSpan RandomTime(TimeSpan maxTime)
        {
            // Uniform in [0, maxTime). For example, NextDouble 0.4 with a 5 second max gives 2
            // seconds; a max of 0 always gives zero.
            return TimeSpan.FromSeconds(randomGenerator.NextDouble() * maxTime.TotalSeconds);
        }

        private void SendResponseThread()
        {
            while (true)
            {
                // Blocks until the next element's delay has passed.
                var searchPacket = responseSchedule.WaitForNextScheduledElement();
                //Search queue has been stopped. Due to how we have designed our threads this only happens when socket is disposed
                //an exception will likely be thrown in WaitForNextScheduledElement eventually. But let us exit thread 
                //before it happens anyhow.
                if (searchPacket == null)
                {
                    Log.Debug("M-SEARCH queue has been stopped. Returning.");
                    return;
                }
                RespondToSearchPacket(searchPacket);
            }
        }

        /// <summary>
        /// Answers through every local interface, with each reply pointing at the web server on
        /// that interface's own address.
        /// </summary>
        private void RespondToSearchPacket(SsdpPacket searchPacket)
        {
            foreach (var client in clients)
            {
                try
                {
                    var customWebServerEndpoint = new System.Net.IPEndPoint(client.LocalIPEndpoint.Address, serverSettings.WebServerPort);
                    var responsePacket = SsdpPacket.CreateResponsePacket(serverSettings, searchPacket.SourceIPEndPoint, customWebServerEndpoint);

                    client.SendPacket(responsePacket);
                }
                catch (ObjectDisposedException e)
                {
                    Log.Info("Failed to send response to {0} probably stopping server, {1}", searchPacket.SourceIPEndPoint, e);
                }
                catch (SocketException e)
                {
                    // A send failure on one interface is logged and does not stop replies on the
                    // others.
                    Log.Warn(string.Format(CultureInfo.InvariantCulture, "Failed to send response to {0} via local {1}", searchPacket.SourceIPEndPoint, client.LocalIPEndpoint), e);
                }
            }
        }
    }
}
