/*
 * Runs a one-shot active SSDP search over the clients the factory creates for the configured
 * network interfaces. SearchAsync subscribes each client and starts receiving, then sends the
 * search packet four times on every client and waits the maximum response time. It disposes the
 * clients at the end however the search ends. Responses are filtered by the optional extra header,
 * parsed, and checked against foundDevices under syncRoot, because several clients can deliver at
 * once; only devices not seen before raise DeviceFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Net.Ssdp.Private.Common;
using CA.Core.Threading;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal class SsdpActiveSearchClient : ISsdpActiveSearchClient
    {
        /// <summary>
        /// Each search packet goes out this many times on every client; with the default 150 ms
        /// spacing the sends span about 450 ms before the final wait.
        /// </summary>
        private const int SearchPacketsToSend = 4;
        private readonly SsdpSearchSettings searchSettings;
        private readonly TimeSpan delayBetweenSearchPackets;
        private readonly TimeSpan maxSearchWaitTime;
        private readonly IList<ISsdpClient> clients;
        /// <summary>
        /// Guards SearchAsync: when TryTake on it fails, SearchAsync throws, so a second search on
        /// the same instance is refused.
        /// </summary>
        private readonly Token isSearchInvoked = new Token();
        /// <summary>
        /// Devices already reported in this search; read and written only under syncRoot, since
        /// responses can arrive on several clients at once.
        /// </summary>
        private readonly IList<SsdpDevice> foundDevices = new List<SsdpDevice>();
        private readonly object syncRoot = new object();

        public SsdpActiveSearchClient(SsdpParameters ssdpParameters, ISsdpClientFactory ssdpClientFactory, ISsdpSearchValues ssdpSearchValues)
        {
            // validation
            Parameter.RequiresNotNull(ssdpParameters);
            Parameter.RequiresNotNull(ssdpParameters.Settings);
            Parameter.RequiresNotNull(ssdpParameters.NetworkInterfaces);
            // The maximum wait goes into the search packet and into the final Task.Delay, which
            // throws on most negative spans, so it must be zero or more.
            Parameter.Requires(ssdpSearchValues.GetMaxDefaultSearchWaitTime() >= TimeSpan.Zero);

            this.searchSettings = ssdpParameters.Settings;
            this.clients = ssdpClientFactory.CreateActiveClients(ssdpParameters.NetworkInterfaces).ToList();

            DeviceFound += (sender, device) => { }; // ensure event is not null
            
            this.delayBetweenSearchPackets = ssdpSearchValues.GetDefaultDelayBetweenSearchPackets();
            this.maxSearchWaitTime = ssdpSearchValues.GetMaxDefaultSearchWaitTime();
        }

        public event EventHandler<SsdpDeviceNotifyEventArgs> DeviceFound;

        public async Task SearchAsync(CancellationToken ct)
        {
            Log.Info("Start search");

            if (!this.isSearchInvoked.TryTake())
                throw new InvalidOperationException("Cannot perform search twice on the same instance");

            try
            {
                // Start of receiving packets. Otherwise search might return
                // with responses we are not listening to.
                await Task.Run(() =>
                {
                    // Handlers are attached before receiving starts so that no response is read
                    // without a subscriber.
                    RegisterClients();

                    // A client that fails to start is logged; the others still receive and send.
                    foreach (var client in this.clients)
                    {
                        try
                        {
                            client.StartReceivingPackets();
                        }
                        catch (System.Net.Sockets.SocketException socketException)
                        {
                            Log.Warn("Socket exception during start receiving packets: {0}", socketException.Message);
                        }
                    }
                }, ct);

                // Cancellation during the sends or waits surfaces as an
                // OperationCanceledException, which none of the catch blocks handle, so it reaches
                // the caller after the finally block has disposed the clients.
                await SendPacketsWithAllClientsAsync(ct);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                Log.Warn("Disposed during start receiving packets: {0}", objectDisposedException.Message);
                // ignore
            }
            catch (System.Net.Sockets.SocketException socketException)
            {
                Log.Warn("Socket exception during start receiving packets: {0}", socketException.Message);
            }
            finally
            {
                // Clients are disposed however the search ends, including cancellation and the
                // caught errors; they stay in the list until Dispose clears it.
                foreach (var client in this.clients)
                    client.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are detached before disposing, so ResponsePacketReceived is no longer
                // subscribed on these clients.
                foreach (var client in this.clients)
                {
                    client.PacketReceived -= ResponsePacketReceived;
                    client.Dispose();
                }

                this.clients.Clear();

                lock (this.syncRoot)
                    this.foundDevices.Clear();
            }
        }

        private async Task SendPacketsWithAllClientsAsync(CancellationToken cancellationToken)
        {
            // This is as UPnP standard specifies: the same packet should be send
            // four times with small delay between packets.
            for (int i = 0; i < SearchPacketsToSend; i++)
            {
                await Task.Run(() =>
                {
                    // A new packet is built for each of the four rounds from the search settings
                    // and the maximum wait time.
                    var searchPacket = SsdpPacket.CreateSearchPacket(this.searchSettings, this.maxSearchWaitTime);

                    foreach (var client in this.clients)
                    {
                        Log.Info("Sending search packet on IP address: " + client.LocalIPEndpoint);

                        try
                        {
                            client.SendPacket(searchPacket);
                        }
                        catch (System.Net.Sockets.SocketException socketException)
                        {
                            Log.Error("Failed to start search {0}", socketException);
                        }
                        catch (ObjectDisposedException objectDisposedException)
                        {
                            Log.Error("Failed to start search {0}", objectDisposedException);
                        }
                    }
                }, cancellationToken);

                // Skipping the delay after the last packet means four sends are separated by three
                // delays, e.g. 3 × 150 ms = 450 ms; with the 20-second wait that follows, a
                // default search lasts at least about 20.45 seconds.
                if (i < SearchPacketsToSend - 1)
                    await Task.Delay(this.delayBetweenSearchPackets, cancellationToken);
            }

            // wait until responses are allowed to receive
            await Task.Delay(this.maxSearchWaitTime, cancellationToken);
        }

        private void ResponsePacketReceived(object sender, SsdpPacketReceivedEventArgs e)
        {
            // When an extra header is configured, responses lacking it are dropped before parsing.
            if (this.searchSettings.ExtraHeader != null &&
                !e.ReceivedPacket.ContainsHeader(this.searchSettings.ExtraHeader)) return;

            var device = SsdpDeviceParser.ParseDevice(e.ReceivedPacket, e.ConnectionInfo.SubnetMask);
            // ParseDevice returns null when LOCATION or max-age is unusable; DeviceFound is raised
            // outside the lock and only for a device not seen before in this search.
            if (device != null && AddDeviceIfNotPresent(device))
                this.DeviceFound(this, new SsdpDeviceNotifyEventArgs(device));
        }

        bool AddDeviceIfNotPresent(SsdpDevice newDevice)
        {
            lock (this.syncRoot)
            {
                foreach (var existingDevice in this.foundDevices)
                {
                    var existingConnectionInfo = existingDevice.ConnectionHandler.PrimaryConnection;
                    var newConnectionInfo = newDevice.ConnectionHandler.PrimaryConnection;

                    // Devices match when these advertised fields and the primary connection's
                    // addresses, subnet mask, description location and external flag are all
                    // equal. DATE and receive time are not compared, so identical replies to the
                    // four repeated search packets give one DeviceFound event. A changed max-age
                    // or SERVER counts as a new device.
                    if (existingDevice.UniqueServiceName == newDevice.UniqueServiceName &&
                        existingDevice.CacheMaxAge == newDevice.CacheMaxAge &&
                        existingDevice.NotificationType == newDevice.NotificationType &&
                        existingDevice.SearchTarget == newDevice.SearchTarget &&
                        existingDevice.Server == newDevice.Server &&
                        existingConnectionInfo.RemoteIPAddress.Address.Equals(newConnectionInfo.RemoteIPAddress.Address) &&
                        existingConnectionInfo.LocalReceivingIPAddress.Address.Equals(newConnectionInfo.LocalReceivingIPAddress.Address) &&
                        existingConnectionInfo.SubnetMask.Equals(newConnectionInfo.SubnetMask) &&
                        existingConnectionInfo.XmlDescriptionLocation.Equals(newConnectionInfo.XmlDescriptionLocation) &&
                        existingConnectionInfo.IsExternalLocation == newConnectionInfo.IsExternalLocation)
                    {
                        return false;
                    }
                }

                this.foundDevices.Add(newDevice);
                return true;
            }
        }

        private void RegisterClients()
        {
            foreach (var client in this.clients)
            {
                client.SetIPMulticastTimeToLive(this.searchSettings.SearchPacketsTimeToLive);
                client.PacketReceived += ResponsePacketReceived;
            }
        }
    }
}
