/*
 * Finds ONVIF devices on one network interface through WS-Discovery and reports each usable IPv4
 * endpoint as a DeviceDiscovered event. A client from discoveryClientProvider runs two searches
 * per announcement request: a general one and one limited to network video transmitters, each
 * tagged with its own user state object. Each result is checked on a worker task for Profile S
 * compliance, name and hardware scopes and the name filter. It is then split into one event per
 * IPv4 listen address. RequestAnnouncementAsync and Stop take syncRoot around the client and
 * isStarted, so Stop can cancel and close while searches are being started.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using System.Xml;

using Telvonex.Core.Logging;
using Telvonex.Net.ProfileS;
using CA.Core.Text;

namespace Telvonex.Net.Discovery.Private.Protocol.WsDiscovery
{
    /// <summary>
    /// Used to receive WsDiscovery messages.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "The discoveryClient is disposed in the Stop method")]
    internal class WsDiscoveryReceiver : IDiscoveryProtocol
    {
        private const string OnvifWwwOnvifOrgName = "onvif://www.onvif.org/name/";
        private const string OnvifWwwOnvifOrgHardware = "onvif://www.onvif.org/hardware/";
        /// <summary>
        /// Devices whose name scope starts with this prefix are dropped unless
        /// discoverTelvonexOnvifCameras is set.
        /// </summary>
        private const string TelvonexName = OnvifWwwOnvifOrgName + "TELVONEX";
        /// <summary>
        /// Stripped from the endpoint address to form the device id.
        /// </summary>
        private const string Uuid = "urn:uuid:";

        private readonly Telvonex.Core.Logging.ILog log = Telvonex.Core.Logging.Log.Create("DeviceDiscovery");
        /// <summary>
        /// Each search runs for this long, 20 seconds, before the client ends it.
        /// </summary>
        private readonly TimeSpan findCriteriaTimeout = TimeSpan.FromSeconds(20);
        private readonly Telvonex.Net.ProfileS.IProfileSComplianceService profileSComplianceService;

        private readonly string networkInterfaceId;
        private readonly bool discoverTelvonexOnvifCameras;
        private readonly Func<string, IWsDiscoveryClient> discoveryClientProvider;
        /// <summary>
        /// Guards isStarted and discoveryClient between Stop and the search task started by
        /// RequestAnnouncementAsync.
        /// </summary>
        private readonly object syncRoot = new object();
        private IWsDiscoveryClient discoveryClient;
        /// <summary>
        /// Replaced by each Start; Stop cancels the searches tagged with these objects.
        /// </summary>
        private object userState;
        private object transmitterUserState;
        private bool isStarted;

        /// <summary>
        /// Initializes a new instance of the <see cref="WsDiscoveryReceiver"/> class.
        /// </summary>
        /// <param name="networkInterfaceId">
        /// The network interface id.
        /// </param>
        /// <param name="discoveryClientProvider">
        /// The discovery client provider.
        /// </param>
        /// <param name="discoverTelvonexOnvifCameras">
        /// To discover Telvonex cameras or not
        /// </param>
        /// <param name="profileSComplianceService">
        /// The Profile S Compliance Service.
        /// </param>
        public WsDiscoveryReceiver(
            string networkInterfaceId,
            Func<string, IWsDiscoveryClient> discoveryClientProvider,
            bool discoverTelvonexOnvifCameras,
            Telvonex.Net.ProfileS.IProfileSComplianceService profileSComplianceService)
        {
            this.networkInterfaceId = networkInterfaceId;
            this.discoverTelvonexOnvifCameras = discoverTelvonexOnvifCameras;
            this.profileSComplianceService = profileSComplianceService;
            this.discoveryClientProvider = discoveryClientProvider;
            // Stop closes the client and sets it to null; Start then creates a new one.
            discoveryClient = discoveryClientProvider(networkInterfaceId);
            discoveryClient.ProgressChanged += FindProgressChanged;
            // No single interface address applies to this receiver, so IpAddress stays null.
            IpAddress = null;
        }

        /// <inheritdoc />
        public event EventHandler<DiscoveredDeviceEventArgs> DeviceDiscovered;

        /// <inheritdoc />
        public event EventHandler<DiscoveredDeviceEventArgs> DeviceLeftNetwork;

        /// <summary>
        /// Gets the ip address.
        /// </summary>
        public UnicastIPAddressInformation IpAddress { get; private set; }

        /// <inheritdoc />
        public Task RequestAnnouncementAsync()
        {
            if (!isStarted)
            {
                throw new InvalidOperationException("The receiver is must be started before requesting announcements");
            }

            // Returns at once; results arrive later through FindProgressChanged.
            return Task.Factory.StartNew(
                () =>
                {
                    // The discovery client refuses a user state that is already in use, so each
                    // search has its own; Stop cancels both. The lock keeps Stop, which may run
                    // before this task, from closing the client under the searches.
                    lock (syncRoot)
                    {
                        // Checked again under the lock because Stop may have run between the check
                        // above and the start of this task.
                        if (isStarted)
                        {
                            discoveryClient.FindAsync(GeneralSearch(), userState);
                            discoveryClient.FindAsync(NetworkVideoTransmitterSearch(), transmitterUserState);
                        }
                    }
                },
                TaskCreationOptions.LongRunning);
        }

        /// <inheritdoc />
        public bool Start()
        {
            if (isStarted)
            {
                throw new InvalidOperationException("The receiver is already started");
            }

            // Stop leaves the client null, so a restart builds and subscribes a fresh one; the
            // first Start uses the one made in the constructor.
            if (discoveryClient == null)
            {
                discoveryClient = discoveryClientProvider(networkInterfaceId);
                discoveryClient.ProgressChanged += FindProgressChanged;
            }

            // New user states for each run, so a restarted receiver does not reuse the objects of
            // searches that Stop cancelled.
            userState = new object();
            transmitterUserState = new object();
            isStarted = true;
            return isStarted;
        }

        /// <inheritdoc />
        public void Stop()
        {
            if (!isStarted)
            {
                throw new InvalidOperationException("The receiver is not started");
            }

            lock (syncRoot)
            {
                // Cleared under the lock so a pending search task sees it before touching the
                // client.
                isStarted = false;
                discoveryClient.CancelAsync(userState);
                discoveryClient.CancelAsync(transmitterUserState);
                // Both searches are cancelled before the close, then the client is dropped so the
                // next Start creates a new one.
                discoveryClient.Close();
                discoveryClient = null;
            }
        }

        private void FindProgressChanged(object sender, WsDiscoveryDeviceEventArgs e)
        {
            // Each result is handled on its own long-running task, so results can be processed,
            // and events raised, concurrently and in any order.
            Task.Factory.StartNew(
                () =>
                    {
                        var discoveryEndpoint = e.EndpointDiscoveryMetadata;
                        // Rejected responses are logged with their listen URIs and raise no event.
                        if (!IsValidDeviceResponse(discoveryEndpoint))
                        {
                            Log.Debug("Discarding device {0}", Format.List(discoveryEndpoint.ListenUris));
                            return;
                        }

                        LogMetadata(discoveryEndpoint);
                        var hardwareName = GetHardwareName(discoveryEndpoint);
                        foreach (var uriAddress in discoveryEndpoint.ListenUris)
                        {
                            var deviceUuid = GetUuid(discoveryEndpoint);
                            string ip = uriAddress.Host;
                            int port = uriAddress.Port;
                            if (IsValidIPv4Address(ip))
                            {
                                var device = new DiscoveryDevice(
                                    ApiMode.Onvif,
                                    new DiscoveryId(deviceUuid),
                                    null,
                                    new IPEndPoint(IPAddress.Parse(ip), port),
                                    networkInterfaceId,
                                    hardwareName);
                                DeviceDiscovered(this, new DiscoveredDeviceEventArgs(device));
                            }
                        }
                    },
                TaskCreationOptions.LongRunning).FailOnFaulted();
        }

        private bool IsValidDeviceResponse(EndpointDiscoveryMetadata endpointDiscoveryMetadata)
        {
            // Checks run in order and the first failure rejects the response: Profile S
            // compliance, then a name scope, then a hardware scope, then the name filter.
            if (!profileSComplianceService.IsProfileSCompliant(endpointDiscoveryMetadata.Scopes))
            {
                log.Trace("Skipping discovered device not compliant to Profile S: {0}", Format.List(endpointDiscoveryMetadata.ListenUris));
                return false;
            }

            var name = ParseScopeValue(endpointDiscoveryMetadata, OnvifWwwOnvifOrgName);
            if (name == null)
            {
                log.Trace("Skipping discovered device when scope section not found: {0}", Format.List(endpointDiscoveryMetadata.ListenUris));
                return false;
            }

            // The hardware scope must exist because GetHardwareName calls ToString on it without a
            // null check.
            if (ParseScopeValue(endpointDiscoveryMetadata, OnvifWwwOnvifOrgHardware) == null)
            {
                log.Trace("Skipping discovered device when scope section not found: {0}", Format.List(endpointDiscoveryMetadata.ListenUris));
                return false;
            }

            if (SkipTelvonexCamera(name))
            {
                log.Trace("Skipping TELVONEX device: {0}", name);
                return false;
            }

            return true;
        }

        private void LogMetadata(EndpointDiscoveryMetadata metadata)
        {
            foreach (var scope in metadata.Scopes)
            {
                log.Trace(metadata.Address + "  " + scope);
            }

            foreach (var uri in metadata.ListenUris)
            {
                log.Trace(metadata.Address + "  " + uri);
            }
        }

        /// <summary>
        /// When discoverTelvonexOnvifCameras is set, nothing is skipped; otherwise names starting
        /// with TelvonexName are skipped, compared case-sensitively by ordinal.
        /// </summary>
        private bool SkipTelvonexCamera(Uri scopeName)
        {
            if (discoverTelvonexOnvifCameras)
            {
                return false;
            }

            if (scopeName.ToString().StartsWith(TelvonexName, StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        private static bool IsValidIPv4Address(string address)
        {
            IPAddress ipAddress;
            // Only IPv4 literals pass; host names and IPv6 addresses return false.
            return IPAddress.TryParse(address, out ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetwork;
        }

        private static Uri ParseScopeValue(EndpointDiscoveryMetadata metadata, string scope)
        {
            // Matches the prefix anywhere in the scope text, not only at its start, and returns
            // the first matching scope or null.
            return metadata.Scopes.FirstOrDefault(scopeUri => scopeUri.ToString().Contains(scope));
        }

        private static string GetUuid(EndpointDiscoveryMetadata metadata)
        {
            // For example, address "urn:uuid:ab12-cd34" becomes "AB12-CD34"; an address without
            // the prefix is only upper-cased.
            return metadata.Address.ToString().Replace(Uuid, string.Empty).ToUpperInvariant();
        }

        private static string GetHardwareName(EndpointDiscoveryMetadata endpointDiscoveryMetadata)
        {
            return ParseScopeValue(endpointDiscoveryMetadata, OnvifWwwOnvifOrgHardware)
                .ToString()
                .Replace(OnvifWwwOnvifOrgHardware, string.Empty);
        }

        private FindCriteria GeneralSearch()
        {
            // No contract filter, so any responding service matches; with MaxResults at
            // int.MaxValue, the search ends only when Duration runs out.
            return new FindCriteria
            {
                Duration = findCriteriaTimeout,
                MaxResults = int.MaxValue
            };
        }

        private FindCriteria NetworkVideoTransmitterSearch()
        {
            // Restricts replies to services advertising the ONVIF NetworkVideoTransmitter type;
            // results still arrive through the same handler as the general search.
            return new FindCriteria
            {
                Duration = findCriteriaTimeout,
                ContractTypeNames =
                {
                    new XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl")
                },
                MaxResults = int.MaxValue
            };
        }
    }
}
