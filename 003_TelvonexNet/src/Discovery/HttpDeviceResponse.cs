using System.Collections.Generic;
using System.Net;

namespace Telvonex.Net.Discovery
{
    /// <summary>
    /// One device found by an HTTP range search, with the parameters it gave when it let the
    /// credentials in.
    /// </summary>
    public class HttpDeviceResponse
    {
        public HttpDeviceResponse(DiscoveryId discoveryId, IPEndPoint endPoint, NetworkCredential credentials, HttpResponseCode responseCode, string networkInterfaceId, string serialNumber, IDictionary<string, string> parameters)
        {
            DiscoveryId = discoveryId;
            EndPoint = endPoint;
            Credentials = credentials;
            ResponseCode = responseCode;
            NetworkInterfaceId = networkInterfaceId;
            SerialNumber = serialNumber;
            Parameters = parameters;
        }

        public DiscoveryId DiscoveryId { get; private set; }

        public IPEndPoint EndPoint { get; private set; }

        public NetworkCredential Credentials { get; private set; }

        public HttpResponseCode ResponseCode { get; private set; }

        public string NetworkInterfaceId { get; private set; }

        /// <summary>
        /// Empty when an unauthorized device did not tell it.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Null unless the response code is Ok.
        /// </summary>
        public IDictionary<string, string> Parameters { get; private set; }
    }
}
