using System;
using System.Net;
using System.Net.Security;

namespace Telvonex.MediaStreaming.RtspClient.HttpConnection
{
    /// <summary>
    /// Where and how the HTTP connections of a stream are made. IdleTimeout bounds the wait
    /// for a connection and for data; every EmitEarlyKeepAliveTimeout a keep-alive is sent
    /// (RTSP streams). Login is HTTP digest, or basic where allowed. InterfaceId names the
    /// local network interface to connect from (null: any).
    /// </summary>
    public class HttpConnectionConfiguration
    {
        public HttpConnectionConfiguration(
            Uri destination,
            NetworkCredential credential,
            TimeSpan idleTimeout,
            TimeSpan emitEarlyKeepAliveTimeout,
            string userAgent,
            bool allowBasicAuthentication = true,
            RemoteCertificateValidationCallback remoteCertificateValidationCallback = null,
            string interfaceId = null)
        {
            Destination = destination;
            Credential = credential;
            IdleTimeout = idleTimeout;
            EmitEarlyKeepAliveTimeout = emitEarlyKeepAliveTimeout;
            UserAgent = userAgent;
            AllowBasicAuthentication = allowBasicAuthentication;
            RemoteCertificateValidationCallback = remoteCertificateValidationCallback;
            InterfaceId = interfaceId;
        }

        public Uri Destination { get; }

        public NetworkCredential Credential { get; }

        public TimeSpan IdleTimeout { get; }

        public TimeSpan EmitEarlyKeepAliveTimeout { get; }

        public string UserAgent { get; }

        public bool AllowBasicAuthentication { get; }

        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; }

        public string InterfaceId { get; }
    }

    /// <summary>
    /// Called with the name and value of each stream parameter that the device gives.
    /// </summary>
    public delegate void StreamParameterReceivedAction(string name, string value);
}
