using System.Collections.Generic;
using System.Net;

namespace Telvonex.Net.Discovery
{
    /// <summary>
    /// What an HTTP range search asks: the parameters, of every address in the ranges, on one
    /// port, with one set of credentials.
    /// </summary>
    public class HttpRangeSearchParameters
    {
        public HttpRangeSearchParameters(IEnumerable<IPRange> ipRanges, int httpPort, NetworkCredential credentials, IList<string> parameterNames)
        {
            IPRanges = ipRanges;
            HttpPort = httpPort;
            Credentials = credentials;
            ParameterNames = parameterNames;
        }

        public IEnumerable<IPRange> IPRanges { get; private set; }

        public int HttpPort { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        public IList<string> ParameterNames { get; private set; }
    }
}
