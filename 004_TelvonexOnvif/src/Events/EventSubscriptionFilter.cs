/*
 * Topic filters and the namespace prefixes they use; the event service joins the filters with "|"
 * and declares each prefix and URI on the topic element.
 */
using System.Collections.Generic;

namespace Telvonex.Onvif.Events
{
    public class EventSubscriptionFilter
    {
        public EventSubscriptionFilter(IEnumerable<string> topicFilters, IDictionary<string, string> namespacePrefixes)
        {
            TopicFilters = topicFilters;
            NamespacePrefixes = namespacePrefixes;
        }

        public IEnumerable<string> TopicFilters { get; private set; }
        public IDictionary<string, string> NamespacePrefixes { get; private set; }
    }
}
