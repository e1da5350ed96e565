/*
 * Registers itself through ApplyClientBehavior as a message inspector on the endpoint's
 * ClientRuntime. Before each request is sent, it adds one header per stored reference parameter
 * unless the message already has a header with that name and namespace. Replies pass through
 * untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Telvonex.Onvif.Events;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    /// <summary>
    /// Puts the reference parameters (the endpoint address's headers, see GetEndpointAddress) into
    /// each request where the channel has not already done so: Mono's channel leaves them out, WCF
    /// on Windows adds them itself.
    /// </summary>
    internal class AddressHeadersBehavior : IEndpointBehavior, IClientMessageInspector
    {
        private readonly IReadOnlyList<EndpointReferenceParameter> referenceParameters;

        public AddressHeadersBehavior(IEnumerable<EndpointReferenceParameter> referenceParameters)
        {
            // The parameters are copied into a list once, and null becomes an empty list. Later
            // changes to the caller's collection have no effect, and a null argument adds no
            // headers.
            this.referenceParameters = (referenceParameters ?? Enumerable.Empty<EndpointReferenceParameter>()).ToList();
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            foreach (var parameter in referenceParameters)
            {
                // FindHeader returns a negative index when no header with this name and namespace
                // exists, so a header the channel already added is not duplicated.
                if (request.Headers.FindHeader(parameter.Name, parameter.ParameterNamespace) < 0)
                {
                    request.Headers.Add(MessageHeader.CreateHeader(parameter.Name, parameter.ParameterNamespace, parameter.Value));
                }
            }

            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
