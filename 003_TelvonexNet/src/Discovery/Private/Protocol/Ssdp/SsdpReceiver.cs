/*
 * Listens for SSDP presence messages on one local IPv4 address and raises DeviceDiscovered or
 * DeviceLeftNetwork for devices it recognises as Telvonex. Start builds SsdpParameters from that
 * address and fixed search settings, gets a presence service from the provider and subscribes to
 * its hello and bye events. Stop unsubscribes and disposes that service. RequestAnnouncementAsync
 * uses the same service, so it needs Start first, and its search replies go through the same hello
 * handler. Each message is parsed into an XmlDeviceDescription, checked by IsValidDevice and
 * turned into a DiscoveryDevice tagged with this receiver's interface id.
 */
namespace Telvonex.Net.Discovery.Private.Protocol.Ssdp
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Telvonex.Core.Logging;
    using Telvonex.Net.Ssdp;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Threading;

    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "The devicePresenceService is disposed in the Stop method")]
    internal class SsdpReceiver : ISsdpReceiver
    {
        /// <summary>
        /// Used as the search hop count in the shared settings below.
        /// </summary>
        private const int SearchPacketsTimeToLive = 6;
        private const int SsdpDefaultPort = 1900;

        private static readonly IPAddress SsdpMulticastAddress = IPAddress.Parse("239.255.255.250");
        /// <summary>
        /// All instances share one settings object: the multicast endpoint on port 1900, the
        /// service type, no timeout and a hop count of 6.
        /// </summary>
        private static readonly SsdpSearchSettings SsdpSettings = new SsdpSearchSettings(serviceType: "urn:telvonex-com:service:BasicService:1", timeOutInSeconds: null, searchHopCount: SearchPacketsTimeToLive, ipEndPoint: new IPEndPoint(SsdpMulticastAddress, SsdpDefaultPort));

        /// <summary>
        /// Matched by a case-sensitive substring test against service type values in IsValidDevice.
        /// </summary>
        private const string Manufacturer = "telvonex";
        private readonly Func<SsdpParameters, ISsdpDevicePresenceService> ssdpPresenceServiceProvider;
        private readonly string networkInterfaceId;
        /// <summary>
        /// Null until the first Start. Each Start replaces it, and Stop disposes it but leaves the
        /// reference in place.
        /// </summary>
        private ISsdpDevicePresenceService devicePresenceService;
        private bool isStarted;

        private readonly ILog log = Log.Create("DeviceDiscovery");

        public SsdpReceiver(
            string networkInterfaceId,
            UnicastIPAddressInformation ipAddress,
            Func<SsdpParameters, ISsdpDevicePresenceService> ssdpPresenceServiceProvider)
        {
            // Only the address is checked here; a null provider or interface id is accepted.
            Parameter.RequiresNotNull(ipAddress, nameof(ipAddress));

            this.ssdpPresenceServiceProvider = ssdpPresenceServiceProvider;
            this.networkInterfaceId = networkInterfaceId;
            this.IpAddress = ipAddress;
            // Empty handlers mean that raising either event never meets a null delegate, even with
            // no subscribers.
            this.DeviceDiscovered += (a, e) => { };
            this.DeviceLeftNetwork += (a, e) => { };
        }

        public event EventHandler<DiscoveredDeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DiscoveredDeviceEventArgs> DeviceLeftNetwork;

        public UnicastIPAddressInformation IpAddress { get; private set; }

        /// <summary>
        /// Throws if already started, and otherwise returns true. After Stop, Start may be called
        /// again and builds a new presence service.
        /// </summary>
        public bool Start()
        {
            if (this.isStarted)
            {
                throw new InvalidOperationException("The receiver is already started");
            }

            this.isStarted = true;
            var ssdpParameters = new SsdpParameters(new[] { this.IpAddress }, SsdpSettings);

                this.devicePresenceService = this.ssdpPresenceServiceProvider(ssdpParameters);
                this.devicePresenceService.DeviceHello += this.HandleHello;
                this.devicePresenceService.DeviceBye += this.HandleBye;
            

            return this.isStarted;
        }

        /// <summary>
        /// Throws if not started. A SocketException during disposal is logged at debug level and
        /// swallowed; any other exception propagates.
        /// </summary>
        public void Stop()
        {
            if (!this.isStarted)
            {
                throw new InvalidOperationException("The receiver is not started");
            }
            this.isStarted = false;

            this.devicePresenceService.DeviceHello -= this.HandleHello;
            this.devicePresenceService.DeviceBye -= this.HandleBye;
            try
            {
                this.devicePresenceService.Dispose();
            }
            catch (SocketException exception)
            {
                log.Debug("Problems when disposing device presence service {0}", exception);
            }
        }

        /// <summary>
        /// Before the first Start the service field is null. Passive search starts outside the try
        /// block, so its failures reach the caller. Cancellation and any other failure of the
        /// active search are only logged, and the returned task still completes normally.
        /// </summary>
        public async Task RequestAnnouncementAsync(CancellationToken ct)
        {
            this.devicePresenceService.StartPassiveSearch();

            // Each reply from the active search goes through HandleHello, so it raises
            // DeviceDiscovered just as an unsolicited hello does.
            var progress = new Telvonex.Core.Threading.Progress<DevicePresenceEventArgs>(ev => HandleHello(this.devicePresenceService, ev));

            try
            {
                await this.devicePresenceService.StartActiveSearchAsync(progress, ct);
            }
            catch (OperationCanceledException)
            {
                log.Info("ActiveSearch canceled.");
            }
            catch (Exception exception)
            {
                log.Error("ActiveSearch failed. {0}", exception);
            }
        }

        public Task RequestAnnouncementAsync()
        {
            return this.RequestAnnouncementAsync(CancellationToken.None);
        }

        /// <summary>
        /// Messages that fail IsValidDevice are dropped without raising an event.
        /// </summary>
        private void HandleHello(object sender, DevicePresenceEventArgs e)
        {
            var xmlDeviceDescription = XmlDeviceDescription.CreateFromDocument(e.Description);

            if (!this.IsValidDevice(xmlDeviceDescription))
            {
                return;
            }

            log.Trace("SSDP Hello received from {0} {1}", xmlDeviceDescription.SerialNumber, e.Device.ConnectionHandler.PrimaryConnection.RemoteIPAddress.Address);
            this.DeviceDiscovered(this, this.CreateDiscoveredEventArg(e, xmlDeviceDescription));
        }

        private void HandleBye(object sender, DevicePresenceEventArgs e)
        {
            var xmlDeviceDescription = XmlDeviceDescription.CreateFromDocument(e.Description);

            if (!this.IsValidDevice(xmlDeviceDescription))
            {
                return;
            }

            log.Trace("SSDP Bye received from {0}", xmlDeviceDescription.SerialNumber);
            this.DeviceLeftNetwork(this, this.CreateDiscoveredEventArg(e, xmlDeviceDescription));
        }

        private DiscoveredDeviceEventArgs CreateDiscoveredEventArg(DevicePresenceEventArgs e, XmlDeviceDescription xmlDeviceDescription)
        {
            IPEndPoint remoteEndpoint;

            // A presentation URL that is missing or not absolute was stored as null, so the
            // sender's address with port 80 is used instead.
            if (xmlDeviceDescription.PresentationUrl == null)
            {
                remoteEndpoint = new IPEndPoint(e.Device.ConnectionHandler.PrimaryConnection.RemoteIPAddress.Address, 80);
                log.Warn("SSDP device did not have a presentationUrl in its device description." +
                         "A fallback will be used. Serialnumber = {0}, RemoteEndpoint = {1}.",
                    xmlDeviceDescription.SerialNumber,
                    remoteEndpoint);
            }
            else
            {
                remoteEndpoint =
                    new IPEndPoint(
                        e.Device.ConnectionHandler.PrimaryConnection.RemoteIPAddress.Address,
                        xmlDeviceDescription.PresentationUrl.Port);
            }

            // The DiscoveryId gets the serial exactly as sent, while the serialNumber field gets
            // the uppercased form.
            return new DiscoveredDeviceEventArgs(new DiscoveryDevice(
                apiMode: ApiMode.Vapix,
                discoveryId: new DiscoveryId(xmlDeviceDescription.SerialNumber),
                serialNumber: xmlDeviceDescription.SerialNumber.ToUpperInvariant(),
                endPoint: remoteEndpoint,
                interfaceId: this.networkInterfaceId,
                modelName: xmlDeviceDescription.ModelName));
        }

        /// <summary>
        /// A device is accepted only if it has a non-empty serial and at least one service whose
        /// ServiceType element contains "telvonex". For example,
        /// "urn:telvonex-com:service:BasicService:1" passes, but "urn:Telvonex-com:..." fails
        /// because the test is case-sensitive.
        /// </summary>
        private bool IsValidDevice(XmlDeviceDescription xmlDeviceDescription)
        {
            if (string.IsNullOrEmpty(xmlDeviceDescription.SerialNumber))
            {
                log.Info("Message from device {0} contained no serial number in device description.", xmlDeviceDescription.UniqueDeviceName);
                return false;
            }

            // ServiceList is never null after construction, so this enumeration needs no null
            // check.
            var serviceList = from XElement x in xmlDeviceDescription.ServiceList
                              select x;

            // Let's see it the device is from Telvonex.
            foreach (XElement service in serviceList)
            {
                var serviceType = service.Element(Telvonex.Net.Ssdp.XmlNodeNames.ServiceType);
                if (serviceType != null)
                {
                    if (serviceType.Value.Contains(Manufacturer))
                    {
                        return true;
                    }
                }
            }
            log.Debug("Message from device {0} was not sent from an Telvonex device", xmlDeviceDescription.UniqueDeviceName);
            return false;
        }
    }
}
