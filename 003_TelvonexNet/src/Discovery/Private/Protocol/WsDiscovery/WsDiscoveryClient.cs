/*
 * Wraps a WCF DiscoveryClient that sends WS-Discovery April 2005 probes by UDP multicast on one
 * network interface. Requests pass through WsDiscoveryEndPointBehavior. Each result the client
 * reports is forwarded as a ProgressChanged event carrying its endpoint metadata. FindAsync and
 * CancelAsync pass straight through, and Close ends the client.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel.Discovery;

namespace Telvonex.Net.Discovery.Private.Protocol.WsDiscovery
{
    /// <summary>
    /// WsDiscoveryClient from onvif.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "The discoveryClient is disposed in the Stop method")]
    internal class WsDiscoveryClient : IWsDiscoveryClient
    {
        private DiscoveryClient discoveryClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="WsDiscoveryClient"/> class.
        /// </summary>
        /// <param name="networkInterfaceId">
        /// The Network interface id to send announce request on.
        /// </param>
        public WsDiscoveryClient(string networkInterfaceId)
        {
            var endpoint = new UdpDiscoveryEndpoint(DiscoveryVersion.WSDiscoveryApril2005)
            {
                Behaviors = { new WsDiscoveryEndPointBehavior() }
            };

            // The casts assume the endpoint's binding is a CustomBinding whose second element is
            // the UDP transport; any other layout makes them throw InvalidCastException.
            var binding = (System.ServiceModel.Channels.CustomBinding)endpoint.Binding;
            var udpTransport = (System.ServiceModel.Channels.UdpTransportBindingElement)binding.Elements[1];
            // Limits outgoing multicast probes to the given interface.
            udpTransport.MulticastInterfaceId = networkInterfaceId;

            discoveryClient = new DiscoveryClient(endpoint);
            // Hooked once here, so results from every search arrive through this one handler.
            discoveryClient.FindProgressChanged += FindProgressChanged;
        }

        /// <inheritdoc />
        public event EventHandler<WsDiscoveryDeviceEventArgs> ProgressChanged;

        /// <inheritdoc />
        [SuppressMessage(
            "Telvonex.StyleCop.CodeRules",
            "AX1005:MethodsNotReturningTasksShouldNotHaveAsyncSuffix",
            Justification = "Exclude framework methods.")]
        public void FindAsync(FindCriteria findCriteria, object userState)
        {
            discoveryClient.FindAsync(findCriteria, userState);
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Telvonex.StyleCop.CodeRules",
            "AX1005:MethodsNotReturningTasksShouldNotHaveAsyncSuffix",
            Justification = "Exclude framework methods.")]
        public void CancelAsync(object userState)
        {
            discoveryClient.CancelAsync(userState);
        }

        /// <inheritdoc />
        public void Close()
        {
            // Repeated calls do nothing; after Close, FindAsync and CancelAsync have no client to
            // use, so Close must be the last call.
            if (discoveryClient != null)
            {
                discoveryClient.Close();
                discoveryClient = null;
            }
        }

        private void FindProgressChanged(object sender, FindProgressChangedEventArgs findProgressChangedEventArgs)
        {
            // Only the endpoint metadata is passed on; the sender is forwarded as given.
            ProgressChanged(sender, new WsDiscoveryDeviceEventArgs(findProgressChangedEventArgs.EndpointDiscoveryMetadata));
        }
    }
}
