/*
 * Subscribes to a device's events and reads them through a pull-point subscription.
 * CreateEventSubscriptionAsync turns the filter into a topic expression XML element, resolves the
 * device's events service URL and creates the subscription. The returned EventSubscription must
 * then be passed to RetrieveEventsAsync and SetSynchronizationPointAsync, which call the
 * pull-point service at the subscription's own address with its reference parameters instead of
 * the events service URL. Each call uses the device's credential.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Onvif.Api.EventServices;
using Telvonex.Onvif.Common.ServiceCommunication;
using Telvonex.Onvif.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using EventPortType = Telvonex.Onvif.Api.EventServices.EventPortType;
using FilterType = Telvonex.Onvif.Api.FilterType;

namespace Telvonex.Onvif.Events.Private
{
    internal class OnvifEventService : IOnvifEventService
    {
        private const string DocumentHeader = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
        /// <summary>
        /// Placeholder {0} takes the namespace declarations and {1} the joined topic filters; for
        /// example prefixes {a: u} and filters [a:X, a:Y] give xmlns:a="u" and the content a:X|a:Y.
        /// </summary>
        private const string TopicXml = @"<wsnt:TopicExpression xmlns:wsnt=""http://docs.oasis-open.org/wsn/b-2"" {0} Dialect=""http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet"">{1}</wsnt:TopicExpression>";

        private readonly IOnvifService<EventPortType> onvifEventService;
        private readonly IOnvifService<PullPointSubscription> onvifEventSubscriptionService;
        private readonly IOnvifUrlService onvifUrlService;

        public OnvifEventService(IOnvifService<EventPortType> onvifEventService, IOnvifService<PullPointSubscription> onvifEventSubscriptionService, IOnvifUrlService onvifUrlService)
        {
            this.onvifEventService = onvifEventService;
            this.onvifEventSubscriptionService = onvifEventSubscriptionService;
            this.onvifUrlService = onvifUrlService;
        }

        public async Task<EventSubscription> CreateEventSubscriptionAsync(OnvifDevice device, EventSubscriptionFilter filter, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Parameter.RequiresNotNull(filter, nameof(filter));

            // The filter XML is built before any network call, so a malformed filter fails here
            // without contacting the device.
            var apiFilter = FormatTopicExpression(filter);

            Func<EventPortType, CreatePullPointSubscriptionResponse> createSubscriptionCall = service =>
            {
                Log.Debug("CreatePullPointSubscription {0}, {1}", device, ToTopicFilter(filter.TopicFilters));
                return service.CreatePullPointSubscription(new CreatePullPointSubscriptionRequest(apiFilter, null, null, null));
            };

            // The service URL is awaited first and only then is the subscription call made.
            var response = await onvifEventService.CallAsync(createSubscriptionCall, await GetServiceUrlAsync(device, ct), device.Credential, ct);

            return new EventSubscription(device, Convert.ToEndpointReference(response));
        }

        /// <summary>
        /// The timeout string and message limit go into the request unchanged; the returned events
        /// are converted lazily on enumeration.
        /// </summary>
        public async Task<IEnumerable<OnvifEvent>> RetrieveEventsAsync(EventSubscription eventSubscription, String timeout, int messageLimit, CancellationToken ct)
        {
            Parameter.RequiresNotNull(eventSubscription, nameof(eventSubscription));

            var device = eventSubscription.Device;
            var endpointReference = eventSubscription.EndpointReference;
            var pullMessagesRequest = Convert.ToPullMessagesRequest(timeout, messageLimit);
            var response = await onvifEventSubscriptionService.CallAsync(service =>
                {
                    Log.Debug("PullMessages {0}", device);
                    return service.PullMessages(pullMessagesRequest);
                }, endpointReference.EndpointAddress, device.Credential, endpointReference.ReferenceParameters, ct);

            return Convert.ToOnvifEvents(response);
        }

        /// <summary>
        /// Uses the same endpoint address and reference parameters as RetrieveEventsAsync and
        /// returns no result.
        /// </summary>
        public async Task SetSynchronizationPointAsync(EventSubscription eventSubscription, CancellationToken ct)
        {
            Parameter.RequiresNotNull(eventSubscription, nameof(eventSubscription));
            var device = eventSubscription.Device;
            var endpointReference = eventSubscription.EndpointReference;

            await onvifEventSubscriptionService.CallAsync(service =>
            {
                Log.Debug("SetSynchronizationPoint {0}", device);
                service.SetSynchronizationPoint();
            }, endpointReference.EndpointAddress, device.Credential, endpointReference.ReferenceParameters, ct);
        }

        private static FilterType FormatTopicExpression(EventSubscriptionFilter filter)
        {
            // The filter always becomes a single XML element holding every topic filter.
            var any = new List<XmlElement>
            {
                ToXml(TopicXml, ToXmlNamespaces(filter.NamespacePrefixes), ToTopicFilter(filter.TopicFilters))
            };

            return new FilterType { Any = any.ToArray() };
        }

        /// <summary>
        /// Values are inserted without escaping, so a "&lt;" or "&amp;" in a filter or namespace
        /// makes LoadXml throw XmlException; the header is prepended so the text parses as a full
        /// document.
        /// </summary>
        private static XmlElement ToXml(string xml, string namespaces, string data)
        {
            string contents = string.Concat(DocumentHeader, string.Format(CultureInfo.InvariantCulture, xml, namespaces, data));
            var doc = new XmlDocument();
            doc.LoadXml(contents);
            return doc.DocumentElement;
        }

        private static string ToTopicFilter(IEnumerable<string> topicFilters)
        {
            // An empty filter list gives an empty string, leaving the topic expression with no
            // content.
            return string.Join("|", topicFilters);
        }

        private static string ToXmlNamespaces(IDictionary<string, string> namespacePrefixes)
        {
            // An empty dictionary gives an empty string, so the element declares only its own wsnt
            // prefix.
            IEnumerable<string> namespaces = namespacePrefixes.Keys.Select(k => string.Format(CultureInfo.InvariantCulture, @"xmlns:{0}=""{1}""", k, namespacePrefixes[k]));
            return string.Join(" ", namespaces);
        }


        private Task<Uri> GetServiceUrlAsync(OnvifDevice device, CancellationToken ct)
        {
            return onvifUrlService.GetServiceUrlAsync(device, ServiceType.Events, ct);
        }
    }
}
