/*
 * A WebClient whose requests connect from a fixed local endpoint, with a five-second timeout.
 * GetWebRequest sets up each request, and the framework then calls BindIPEndPointCallback to pick
 * the local endpoint.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace Telvonex.Net
{
    internal class LocalWebClient : WebClient
    {
        private const int ForceConnectionClosedTimeout = 0;
        private const int RequestTimeout = 5000;
        private const int MaximumNumberOfRetries = 1000;

        private readonly IPEndPoint localReceivingEndPoint;

        public LocalWebClient(IPEndPoint localReceivingEndPoint)
        {
            this.localReceivingEndPoint = localReceivingEndPoint;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            request.ServicePoint.BindIPEndPointDelegate = this.BindIPEndPointCallback;
            // A lease timeout of zero closes the connection after the request instead of keeping
            // it for reuse.
            request.ServicePoint.ConnectionLeaseTimeout = ForceConnectionClosedTimeout;
            request.Timeout = RequestTimeout;
            return request;
        }

        [DebuggerNonUserCode]
        private IPEndPoint BindIPEndPointCallback(ServicePoint servicePoint, IPEndPoint ignored, int retryCount)
        {
            // The framework calls again with a higher retryCount while binding fails; throwing
            // past 1000 ends that loop.
            if (retryCount <= MaximumNumberOfRetries)
            {
                return this.localReceivingEndPoint;
            }

            throw new WebException("Could not bind to local endpoint");
        }
    }
}
