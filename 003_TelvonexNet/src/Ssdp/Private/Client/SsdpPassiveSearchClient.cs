/*
 * Listens for SSDP multicast announcements on each configured local address. For each parsed
 * announcement that matches the optional search target and extra header, it raises DeviceFound,
 * with no de-duplication. StartSearch creates and registers one passive client per address and
 * subscribes to network change notifications; StopSearch unsubscribes and disposes. On each
 * network change every address's interface status is compared with the last one seen: going down
 * drops the multicast membership, coming back up replaces the client. syncRoot serialises the
 * client list between start, network callbacks and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Net.Ssdp.Private.Common;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal class SsdpPassiveSearchClient : ISsdpPassiveSearchClient
    {
        private readonly SsdpSearchSettings searchSettings;
        private readonly IEnumerable<UnicastIPAddressInformation> listenAddresses;
        private readonly INetworkChangeNotifications networkChangeNotifications;
        private readonly IIPAddressHelper ipAddressHelper;
        private readonly ISsdpClientFactory ssdpClientFactory;
        /// <summary>
        /// One entry per address whose client was created; addresses where the factory returned
        /// null get no entry and are not retried on network changes.
        /// </summary>
        private readonly IList<SsdpClientAndStatus> ssdpClientAndStatuses;
        private readonly object syncRoot = new object();

        public SsdpPassiveSearchClient(SsdpParameters ssdpParameters,
                                       INetworkChangeNotifications networkChangeNotifications,
                                       IIPAddressHelper ipAddressHelper,
                                       ISsdpClientFactory ssdpClientFactory)
        {
            Parameter.RequiresNotNull(ssdpParameters);
            Parameter.RequiresNotNull(ssdpParameters.Settings);
            Parameter.RequiresNotNull(ssdpParameters.NetworkInterfaces);

            this.networkChangeNotifications = networkChangeNotifications;
            this.ipAddressHelper = ipAddressHelper;
            this.ssdpClientFactory = ssdpClientFactory;

            this.searchSettings = ssdpParameters.Settings;
            this.listenAddresses = ssdpParameters.NetworkInterfaces;
            this.ssdpClientAndStatuses = new List<SsdpClientAndStatus>();
            DeviceFound += (sender, device) => { }; // ensure event is not null
        }

        public event EventHandler<SsdpDeviceNotifyEventArgs> DeviceFound;

        public void StartSearch()
        {
            Log.Info("Start search");

            foreach (var listenAddress in this.listenAddresses)
            {
                var client = this.ssdpClientFactory.TryCreatePassiveClient(listenAddress,
                                                                            this.searchSettings.MulticastIPEndpoint.Port);
                // A null client means no socket could be made for this address, so it is skipped
                // without stopping the others.
                if(client == null) continue;

                var status = new SsdpClientAndStatus(client, listenAddress);
                lock (this.syncRoot)
                {
                    this.ssdpClientAndStatuses.Add(status);
                }

                RegisterClient(client);
            }

            // Registration comes after all clients exist, so the first NetworkChanged call sees
            // the full list.
            this.networkChangeNotifications.Register(NetworkChanged);
        }

        public void StopSearch()
        {
            Log.Info("Stop search");

            // Unregistering first keeps NetworkChanged from recreating clients while or after
            // Dispose clears the list.
            this.networkChangeNotifications.Unregister(NetworkChanged);
            Dispose();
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
                lock (this.syncRoot)
                {
                    foreach (var client in this.ssdpClientAndStatuses)
                    {
                        client.SsdpClient.PacketReceived -= NotifyPacketReceived;
                        client.SsdpClient.Dispose();
                    }

                    this.ssdpClientAndStatuses.Clear();
                }
            }
        }

        private void NetworkChanged()
        {
            lock (this.syncRoot)
            {
                foreach (var ssdpClientAndStatus in this.ssdpClientAndStatuses)
                {
                    var operationalStatus = this.ipAddressHelper.GetStatusForLocalEndpoint(ssdpClientAndStatus.LocalEndpoint);
                    // Only transitions act, and statuses start as Up, so the first change that
                    // matters is a drop; e.g. Up → Down drops the group, and a later Down → Up
                    // recreates the client.
                    if (ssdpClientAndStatus.LastKnownOperationalStatus != operationalStatus)
                    {
                        ssdpClientAndStatus.LastKnownOperationalStatus = operationalStatus;
                        if (operationalStatus == OperationalStatus.Up) RecreateClientAndStartListen(ssdpClientAndStatus);
                        else DropMulticastGroup(ssdpClientAndStatus);
                    }
                }
            }
        }

        private void DropMulticastGroup(SsdpClientAndStatus client)
        {
            // Removes the socket from multicast group. 
            // This is done because sockets are still actively waiting for socket acknowledgment
            // even though network is not Up anymore.
            try
            {
                client.SsdpClient.DropMulticastGroup(this.searchSettings.MulticastIPEndpoint.Address);
            }
            catch (SocketException socketException)
            {
                Log.Warn("Failed to unbind passive search {0}", socketException);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                Log.Warn("Trying to bind to client already disposed {0}", objectDisposedException);
            }
        }

        private void RecreateClientAndStartListen(SsdpClientAndStatus client)
        {
            // The replacement is created before the old client is disposed, so if the factory
            // returns null the old client stays in place. Its status is already recorded as Up, so
            // recreation is not tried again until the status leaves Up and returns.
            var newSocket = this.ssdpClientFactory.TryCreatePassiveClient(client.LocalEndpoint,
                                             this.searchSettings.MulticastIPEndpoint.Port);
            if (newSocket == null) return;

            client.SsdpClient.Dispose();
            client.SsdpClient = newSocket;
            // RegisterClient subscribes, starts receiving and joins the multicast group on the new
            // client.
            RegisterClient(client.SsdpClient);
        }


        private void NotifyPacketReceived(object sender, SsdpPacketReceivedEventArgs e)
        {
            // Announcements whose NT differs from the search target, or that lack the configured
            // extra header, are dropped before parsing; every parsed announcement is raised, so
            // repeats produce repeated events.
            if (!MatchesSearchTarget(e)) return;
            if (this.searchSettings.ExtraHeader != null && !e.ReceivedPacket.ContainsHeader(this.searchSettings.ExtraHeader)) return;

            var device = SsdpDeviceParser.ParseDevice(e.ReceivedPacket, e.ConnectionInfo.SubnetMask);
            if (device != null)
                DeviceFound(this, new SsdpDeviceNotifyEventArgs(device));
        }

        private bool MatchesSearchTarget(SsdpPacketReceivedEventArgs e)
        {
            // A null search target accepts every NT; otherwise NT must equal it exactly, case
            // included.
            return this.searchSettings.SearchTarget == null ||
                   e.ReceivedPacket.TryGetHeaderValue("NT") == this.searchSettings.SearchTarget;
        }

        private void RegisterClient(ISsdpClient client)
        {
            try
            {
                // Subscribing before StartReceivingPackets means no packet is received without a
                // handler; the multicast join comes last, with the configured TTL.
                client.PacketReceived += NotifyPacketReceived;
                client.StartReceivingPackets();
                client.JoinMulticastGroup(this.searchSettings.SearchPacketsTimeToLive, this.searchSettings.MulticastIPEndpoint.Address);
            }
            catch (SocketException socketException)
            {
                // Failures are only logged, so the client stays in the list and can still be
                // recreated on a later status change.
                Log.Warn("Failed to bind passive search {0}", socketException);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                Log.Warn("Trying to bind to client already disposed {0}", objectDisposedException);
            }
        }
    }
}
