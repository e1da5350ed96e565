/*
 * Turns event service responses into the library's event types and builds pull requests. A
 * subscription response becomes an endpoint URI plus parameters, and a pull response becomes one
 * event per notification message.
 */
using Telvonex.Onvif.Api.EventServices;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.Onvif.Events.Private
{
    static internal class Convert
    {
        public static EndpointReference ToEndpointReference(CreatePullPointSubscriptionResponse response)
        {
            // The Uri constructor throws UriFormatException when the address is not a valid
            // absolute URI; parameters stay null when the response carries none.
            var uri = new System.Uri(response.SubscriptionReference.Address.Value);

            var parameters = response.SubscriptionReference.ReferenceParameters == null ? null :
                ToEndpointReferenceParameters(response.SubscriptionReference.ReferenceParameters.Any);

            return new EndpointReference(uri, parameters);
        }

        public static PullMessagesRequest ToPullMessagesRequest(string timeout, int messageLimit)
        {
            return new PullMessagesRequest(timeout, messageLimit, new System.Xml.XmlElement[0]);
        }

        public static IEnumerable<OnvifEvent> ToOnvifEvents(PullMessagesResponse response)
        {
            // Select is lazy, so conversion runs each time the result is enumerated; First throws
            // InvalidOperationException when a message's topic has no nodes, and the event keeps
            // that first node's Value.
            return response.NotificationMessage.Select(msg =>
                new OnvifEvent(msg.Topic.Any
                    .First()
                    .Value));
        }

        /// <summary>
        /// ToList copies the parameters at once, so the result does not depend on the source
        /// sequence later.
        /// </summary>
        private static IReadOnlyList<EndpointReferenceParameter> ToEndpointReferenceParameters(IEnumerable<System.Xml.XmlElement> source)
        {
            return source.Select(param => new EndpointReferenceParameter(param.LocalName, param.InnerText, param.NamespaceURI))
                         .ToList();
        }
    }
}
