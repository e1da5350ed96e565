/*
 * An endpoint behavior that only affects the client side, where it adds a RemoveAnonymousReplyTo
 * inspector to the client runtime. Validation, binding parameters and dispatch are left unchanged.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telvonex.Net.Discovery.Private.Protocol.WsDiscovery
{
    /// <summary>
    /// The main end point behavior for WsDiscovery.
    /// </summary>
    public class WsDiscoveryEndPointBehavior : IEndpointBehavior
    {
        /// <inheritdoc />
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <inheritdoc />
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <inheritdoc />
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        /// <inheritdoc />
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Each client runtime gets its own inspector, which then sees every outgoing request.
            clientRuntime.MessageInspectors.Add(new RemoveAnonymousReplyTo());
        }
    }
}
