/*
 * Builds the list of discovery receivers for a set of network interfaces, choosing protocols by
 * the server default flags. Bonjour and SSDP receivers are created once per unicast address of an
 * interface, while a WS-Discovery receiver is created once per interface after its addresses.
 * Bonjour receivers get their port from the admin settings or the default. SSDP receivers come
 * from an injected factory, and WS-Discovery receivers build their own clients through a factory
 * lambda.
 */
namespace Telvonex.Net.Discovery.Private.Protocol
{
    using System;
    using System.Collections.Generic;
    using System.Net.NetworkInformation;
    using CA.Core.ApplicationSettings;
    using Telvonex.Core.Contracts;
    using Telvonex.Net.Discovery.Private.Protocol.Bonjour;
    using Telvonex.Net.Discovery.Private.Protocol.Ssdp;
    using Telvonex.Net.Discovery.Private.Protocol.WsDiscovery;
    using Telvonex.Net.ProfileS;

    /// <summary>Provides access to your concrete IDiscoveryProtocol classes.</summary>
    internal class DiscoveryProtocolProvider : IDiscoveryProtocolProvider
    {
        /// <summary>
        /// Read from the settings service when the provider is constructed; only the Bonjour port
        /// lookup uses it.
        /// </summary>
        private readonly IServerAdminSettings serverSettings = SettingsService.Get<IServerAdminSettings>();

        private readonly IServerDefaultValues serverDefaultValues;

        private readonly IProfileSComplianceService profileSComplianceService;

        /// <summary>
        /// Factory mapping an interface id and one of its unicast addresses to an SSDP receiver,
        /// invoked once per address when SSDP discovery is enabled.
        /// </summary>
        private readonly Func<string, UnicastIPAddressInformation, global::Telvonex.Net.Discovery.Private.Protocol.Ssdp.ISsdpReceiver>
            ssdpReceiverProvider;

        public DiscoveryProtocolProvider(
            IServerDefaultValues serverDefaultValues,
            Func<string, UnicastIPAddressInformation, global::Telvonex.Net.Discovery.Private.Protocol.Ssdp.ISsdpReceiver>
                ssdpReceiverProvider,
            IProfileSComplianceService profileSComplianceService)
        {
            Parameter.RequiresNotNull(serverDefaultValues);

            this.serverDefaultValues = serverDefaultValues;
            this.ssdpReceiverProvider = ssdpReceiverProvider;
            this.profileSComplianceService = profileSComplianceService;
        }

        #region IDiscoveryProtocolProvider Members

        /// <summary>
        /// Example: one interface with two addresses and all three flags on yields two Bonjour, two
        /// SSDP and one WS-Discovery receiver, five in all, in that interleaved order.
        /// </summary>
        public IList<IDiscoveryProtocol> Provide(IEnumerable<NetworkInterfaceWithAddresses> networkInterfaces)
        {
            Parameter.RequiresNotNull(networkInterfaces);

            IList<IDiscoveryProtocol> protocols = new List<IDiscoveryProtocol>();
            foreach (NetworkInterfaceWithAddresses networkInterface in networkInterfaces)
            {
                foreach (UnicastIPAddressInformation unicastIpInfo in networkInterface.Addresses)
                {
                    // The flags are read again on every pass, so each address checks the current
                    // values.
                    if (this.serverDefaultValues.DefaultUseBonjourDiscovery)
                    {
                        protocols.Add(this.CreateBonjourProtocol(networkInterface.Id, unicastIpInfo));
                    }

                    if (this.serverDefaultValues.DefaultUseSsdpDiscovery)
                    {
                        protocols.Add(this.CreateSsdpProtocol(networkInterface.Id, unicastIpInfo));
                    }
                }

                // Sits outside the address loop, so an interface gets a WS-Discovery receiver even
                // when it has no unicast addresses.
                if (this.serverDefaultValues.DefaultUseWebServicesDiscovery)
                {
                    protocols.Add(
                        CreateWsDiscoveryProtocol(
                            networkInterface.Id,
                            this.serverDefaultValues.DefaultDiscoverTelvonexOnvifCameras,
                            this.profileSComplianceService));
                }
            }

            return protocols;
        }
        #endregion


        #region Non-public methods
        #region Bonjour
        private IDiscoveryProtocol CreateBonjourProtocol(
            string networkInterfaceId,
            UnicastIPAddressInformation address)
        {
            Parameter.RequiresNotNull(address);

            // A configured port takes precedence; the default is used only when the setting
            // returns null.
            int bonjourPort =
                this.serverSettings.GetBonjourPort()
                ?? this.serverDefaultValues.DefaultBonjourPort;

            // Each receiver gets its own new parser instance.
            return new BonjourReceiver(
                new BonjourParser(),
                networkInterfaceId,
                address,
                bonjourPort);
        }
        #endregion

        #region SSDP
        private IDiscoveryProtocol CreateSsdpProtocol(
            string networkInterfaceId,
            UnicastIPAddressInformation address)
        {
            Parameter.RequiresNotNull(address);

            // Returns whatever the injected factory produces for this interface and address.
            return
                this.ssdpReceiverProvider(networkInterfaceId, address);
        }
        #endregion

        #region WS-Discovery
        private static IDiscoveryProtocol CreateWsDiscoveryProtocol(
            string networkInterfaceId,
            bool discoverTelvonexOnvifCameras,
            IProfileSComplianceService profileSComplianceService)
        {
            // The lambda defers client creation to the receiver, which supplies the interface id
            // when it needs a WsDiscoveryClient.
            return new WsDiscoveryReceiver(
                networkInterfaceId,
                (interfaceId) => new WsDiscoveryClient(interfaceId),
                discoverTelvonexOnvifCameras,
                profileSComplianceService);
        }
        #endregion
        #endregion
    }
}
