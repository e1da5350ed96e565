/*
 * The passive search is started once under a lock and reports through DeviceHello and DeviceBye;
 * each active search gets a client of its own and reports through the caller's progress. Every
 * device found goes through ReportAsync, which downloads and parses the description and caches it
 * by USN, so that a later leave notice can be paired with it. Disposal cancels one shared token,
 * which is linked into every active search and stops reports whose download finishes after it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Telvonex.Core.Logging;

namespace Telvonex.Net.Ssdp.Private.Client
{
    /// <summary>
    /// Joins the passive and the active search: each device found is reported with the
    /// description fetched from its location, through the local address that received it. A
    /// device that leaves is reported with the description it had when it came.
    /// </summary>
    internal class SsdpDevicePresenceService : ISsdpDevicePresenceService
    {
        private readonly SsdpParameters ssdpParameters;
        /// <summary>
        /// Factories called with the parameters: the passive one at most once per instance, the
        /// active one once per StartActiveSearchAsync call.
        /// </summary>
        private readonly Func<SsdpParameters, ISsdpPassiveSearchClient> passiveSearchClientProvider;
        private readonly Func<SsdpParameters, ISsdpActiveSearchClient> activeSearchClientProvider;
        /// <summary>
        /// Downloads descriptions from a given local address, so the request goes out through the
        /// address that received the device's packet.
        /// </summary>
        private readonly IAsyncLocalWebClient webClient;

        // Descriptions by USN, kept for the byebye of the device.
        private readonly ConcurrentDictionary<string, XDocument> descriptions = new ConcurrentDictionary<string, XDocument>();
        /// <summary>
        /// Cancelled by Dispose; it also serves as the disposed flag and is linked into every
        /// active search's token.
        /// </summary>
        private readonly CancellationTokenSource disposed = new CancellationTokenSource();
        /// <summary>
        /// Guards passiveSearchClient together with the start and dispose steps, so a start that
        /// races a dispose cannot leave a client running.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Null until the first StartPassiveSearch and never reset, which is what makes later calls
        /// do nothing.
        /// </summary>
        private ISsdpPassiveSearchClient passiveSearchClient;

        public SsdpDevicePresenceService(
            SsdpParameters ssdpParameters,
            Func<SsdpParameters, ISsdpPassiveSearchClient> passiveSearchClientProvider,
            Func<SsdpParameters, ISsdpActiveSearchClient> activeSearchClientProvider,
            IAsyncLocalWebClient webClient)
        {
            this.ssdpParameters = ssdpParameters;
            this.passiveSearchClientProvider = passiveSearchClientProvider;
            this.activeSearchClientProvider = activeSearchClientProvider;
            this.webClient = webClient;
            // Empty handlers let both events be raised without a null check.
            DeviceHello += (sender, e) => { };
            DeviceBye += (sender, e) => { };
        }

        public event EventHandler<DevicePresenceEventArgs> DeviceHello;

        public event EventHandler<DevicePresenceEventArgs> DeviceBye;

        public void StartPassiveSearch()
        {
            lock (syncRoot)
            {
                // A second call, or any call after Dispose, returns without creating a client.
                if (passiveSearchClient != null || disposed.IsCancellationRequested)
                {
                    return;
                }

                passiveSearchClient = passiveSearchClientProvider(ssdpParameters);
                passiveSearchClient.DeviceFound += PassiveDeviceFound;
                passiveSearchClient.StartSearch();
            }
        }

        public async Task StartActiveSearchAsync(IProgress<DevicePresenceEventArgs> progress, CancellationToken ct)
        {
            // DeviceFound can fire on other threads, hence the lock. The report tasks are awaited
            // after the search, so the returned task ends only when every device found has been
            // reported or dropped.
            var reports = new List<Task>();
            // Cancelled by the caller's token or by Dispose, whichever comes first.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, disposed.Token))
            using (var activeSearchClient = activeSearchClientProvider(ssdpParameters))
            {
                activeSearchClient.DeviceFound += (sender, e) =>
                {
                    var report = ReportAsync(e.Device, progress);
                    lock (reports)
                    {
                        reports.Add(report);
                    }
                };
                // If the search throws, for example on cancellation, the exception leaves here and
                // the reports already started are not awaited.
                await activeSearchClient.SearchAsync(cts.Token).ConfigureAwait(false);
            }

            Task[] pending;
            lock (reports)
            {
                // Copied under the lock because the handler may still be adding to the list.
                pending = reports.ToArray();
            }

            // ReportAsync catches download and parse errors itself, so one failing device does not
            // fault this task; other exceptions do.
            await Task.WhenAll(pending).ConfigureAwait(false);
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                // A second call returns early, so the passive client is stopped only once.
                if (disposed.IsCancellationRequested)
                {
                    return;
                }

                disposed.Cancel();
                if (passiveSearchClient != null)
                {
                    // Unsubscribed before stopping, so notifications that arrive while it stops
                    // are no longer handled.
                    passiveSearchClient.DeviceFound -= PassiveDeviceFound;
                    passiveSearchClient.StopSearch();
                }
            }
        }

        private void PassiveDeviceFound(object sender, SsdpDeviceNotifyEventArgs e)
        {
            // The event handler is synchronous, so the work runs as a task of its own that is
            // passed to FailOnFaulted and not awaited.
            HandlePassiveAsync(e.Device).FailOnFaulted();
        }

        private async Task HandlePassiveAsync(SsdpDevice device)
        {
            // A leave is reported only for a USN whose description an earlier hello or search
            // answer cached; the removal means a second leave for the same USN raises nothing.
            if (device.NotificationType == NotificationType.Leave)
            {
                XDocument description;
                if (descriptions.TryRemove(device.UniqueServiceName, out description))
                {
                    DeviceBye(this, new DevicePresenceEventArgs(device, description));
                }

                return;
            }

            // Wraps DeviceHello in a progress, so passive and active reports share ReportAsync.
            await ReportAsync(device, new Telvonex.Core.Threading.Progress<DevicePresenceEventArgs>(e => DeviceHello(this, e))).ConfigureAwait(false);
        }

        private async Task ReportAsync(SsdpDevice device, IProgress<DevicePresenceEventArgs> progress)
        {
            // Only the primary connection is used: its description location and the local address
            // that received the packet.
            var connection = device.ConnectionHandler.PrimaryConnection;
            XDocument description;
            try
            {
                // Requests from the receiving address, with port 0 leaving the local port open.
                var text = await webClient.DownloadStringTaskAsync(connection.XmlDescriptionLocation, new IPEndPoint(connection.LocalReceivingIPAddress.Address, 0)).ConfigureAwait(false);
                description = XDocument.Parse(text);
            }
            catch (Exception e) when (e is WebException || e is XmlException)
            {
                // A device whose description cannot be fetched or parsed is logged and not
                // reported, and nothing is cached for it.
                Log.Warn("No device description from {0}: {1}", connection.XmlDescriptionLocation, e.Message);
                return;
            }

            // Checked after the await, so a download that completes after Dispose neither caches
            // nor reports.
            if (disposed.IsCancellationRequested)
            {
                return;
            }

            // Without a USN the device is still reported but cannot be paired with a later leave.
            if (device.UniqueServiceName != null)
            {
                // The indexer overwrites, so a repeated answer replaces the cached description
                // with the newest.
                descriptions[device.UniqueServiceName] = description;
            }

            progress.Report(new DevicePresenceEventArgs(device, description));
        }
    }
}
