using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Telvonex.Net.Ssdp.Private.Common;
using Telvonex.Net.Web;
using Telvonex.Core.Logging;
using Telvonex.Core.Contracts;

namespace Telvonex.Net.Ssdp.Private.Server
{
    /// <summary>
    /// SSDP server capable of announcing presence of devices and responding to 
    /// presence notes (M-SEARCH). The server uses a web server to return URI's 
    /// to resources used by a device (typically description and 'control panel')
    /// </summary>
    internal class SsdpServer : ISsdpServer
    {
        private readonly ISimpleWebServer webServer;
        private readonly IList<ISsdpClient> clients;
        private readonly ISsdpNotifySender notifier;
        private readonly ISsdpSearchPacketResponder searchResponder;
        private readonly SsdpServerSettings serverSettings;

        /// <summary>
        /// Constructor for SSDP server.
        /// </summary>
        /// <param name="serverSettings">Configuration data for both SSDP and web server.</param>
        /// <param name="webServerProvider">Delegate for web server creation</param>
        /// <param name="clientFactory">Creates clients given network information</param>
        /// <param name="notifySenderProvider">Provider of notify senders</param>
        /// <param name="searchResponderProvider">Provider of search responders</param>
        public SsdpServer(SsdpServerSettings serverSettings, Func<int, ISimpleWebServer> webServerProvider, ISsdpClientFactory clientFactory, Func<SsdpServerParameters, ISsdpNotifySender> notifySenderProvider, Func<SsdpServerParameters, ISsdpSearchPacketResponder> searchResponderProvider)
        {
            Parameter.RequiresNotNull(serverSettings);

            this.serverSettings = serverSettings;
            // The web server is created on the same port that responses advertise in their
            // location endpoint.
            webServer = webServerProvider(serverSettings.WebServerPort);
            // Clients are bound to the SSDP multicast port on each configured address and are
            // shared by the notifier and the responder.
            clients = clientFactory.CreateServerClients(serverSettings.IPAddresses, serverSettings.MulticastEndpoint.Port).ToList();
            // The notifier and the responder each get their own Random instance.
            notifier = notifySenderProvider(new SsdpServerParameters(serverSettings, clients, new Random()));
            searchResponder = searchResponderProvider(new SsdpServerParameters(serverSettings, clients, new Random()));
            // Publishes the description before start, so the page exists once announcements go
            // out. This path must match the page replaced in UpdateXmlDevice.
            webServer.AddOrUpdatePage(SsdpConstants.DescriptionPath, XmlFileHelper.SerializeToXmlString(serverSettings.DeviceDescription));
        }

        /// <summary>
        /// Tells the server to start
        /// Sends the announcement packet right away. They will also become visible
        /// to new clients while starting. An interval system initiated which will 
        /// re-announce packets when required.
        /// </summary>
        public void StartServer()
        {
            Log.Info("Entering network");
            
            // The web server starts first, so description URLs in the first notify packets can
            // already be fetched.
            webServer.Start();
            notifier.StartSendingNotifyPackets();
            searchResponder.StartListenAndRespond();
        }

        /// <summary>
        /// Tells the server to stop.
        /// Sends the bye-bye packet right away and stops the interval system.
        /// </summary>
        public void StopServer()
        {
            Log.Info("Stopping server");
            // The bye-bye is sent before listening stops, while the clients are still usable.
            notifier.StopNotifySendingAndSendByeByePacket();
            searchResponder.StopListenAndRespond();
            // The web server stops last, after clients are told the device is leaving.
            webServer.Stop();
        }

        /// <summary>
        /// Updates the xml description of the device. This can be used by a server to inform 
        /// property changes to clients
        /// </summary>
        /// <param name="device">The XML document which describes the device</param>
        public void UpdateXmlDevice(XDocument device)
        {
			Log.Debug("Updating XML description");
            // Settings are updated as well as the page, because response packets are built from
            // these settings.
            serverSettings.DeviceDescription = device;
            webServer.AddOrUpdatePage(SsdpConstants.DescriptionPath, XmlFileHelper.SerializeToXmlString(device));
			// Forces an immediate notify so clients notice the change without waiting for the next
			// interval.
			notifier.ForceSendNotify();
        }

        /// <summary>
        /// Uppdates the mappings between local and public IP addresses.
        /// </summary>
        /// <param name="configuration">A dictionary containing local to public IP mappings</param>
        public void UpdateExternalConfiguration(IDictionary<IPAddress, IPEndPoint> configuration)
        {
            Log.Info("Updating external configuration");
            serverSettings.ExternalConfigurations = configuration;
            notifier.ForceSendNotify();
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
                // Clients are disposed last, since the responder and notifier use them until they
                // are disposed.
                searchResponder.Dispose();
                notifier.Dispose();
                webServer.Dispose();

                foreach (var client in clients)
                {
                    client.Dispose();
                }
            }
        }
    }
}
