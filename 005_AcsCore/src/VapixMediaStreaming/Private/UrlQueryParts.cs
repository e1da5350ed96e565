/*
 * Collects name=value pairs in the order added and joins them with "&" into a query string,
 * escaping nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AcsCore.VapixMediaStreaming.Private
{
    internal class UrlQueryParts
    {
        private readonly List<string> parts = new List<string>();

        public void Add(string parameter, string value)
        {
            parts.Add(string.Format(CultureInfo.InvariantCulture, "{0}={1}", parameter, value));
        }

        public void Add(string parameter, int value)
        {
            Add(parameter, value.ToString(CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            // An unseeded Aggregate throws on an empty list, so Add must come first; both builders
            // always add camera or video.
            return parts.Aggregate((query, next) => query + "&" + next);
        }
    }
}
