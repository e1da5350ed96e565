using System;
using System.Net;
using Telvonex.MediaStreaming.RtspClient.HttpConnection;

namespace Telvonex.MediaStreaming.HttpMjpegClient
{
    /// <summary>
    /// Where and how to fetch an M-JPEG stream over HTTP: connectTimeout bounds the connecting
    /// and the reply, keepConnectionTimeout the wait for data after that.
    /// </summary>
    public class MjpegCameraConnectorParameters
    {
        public MjpegCameraConnectorParameters(
            Uri uri,
            NetworkCredential credentials,
            TimeSpan connectTimeout,
            TimeSpan keepConnectionTimeout,
            string userAgent,
            bool allowBasicAuthentication = true,
            string interfaceId = null)
        {
            Uri = uri;
            Credentials = credentials;
            ConnectTimeout = connectTimeout;
            KeepConnectionTimeout = keepConnectionTimeout;
            UserAgent = userAgent;
            AllowBasicAuthentication = allowBasicAuthentication;
            InterfaceId = interfaceId;
        }

        public Uri Uri { get; }

        public NetworkCredential Credentials { get; }

        public TimeSpan ConnectTimeout { get; }

        public TimeSpan KeepConnectionTimeout { get; }

        public string UserAgent { get; }

        public bool AllowBasicAuthentication { get; }

        public string InterfaceId { get; }
    }

    /// <summary>
    /// The source and input of an M-JPEG filter thread: a GET of the multipart stream with
    /// digest or basic login; Read gives the bytes of the reply's body.
    /// </summary>
    public class MjpegCameraConnector : ISourceFilter, IByteReadFilter
    {
        private readonly MjpegCameraConnectorParameters parameters;
        private HttpStreamConnection connection;
        private volatile bool ended;

        public MjpegCameraConnector(MjpegCameraConnectorParameters parameters)
        {
            this.parameters = parameters;
        }

        public void Start()
        {
            ended = false;
            var configuration = new HttpConnectionConfiguration(
                parameters.Uri,
                parameters.Credentials,
                parameters.ConnectTimeout,
                TimeSpan.Zero,
                parameters.UserAgent,
                parameters.AllowBasicAuthentication,
                null,
                parameters.InterfaceId);
            connection = HttpStreamConnection.Open(parameters.Uri, configuration, new HttpAuthenticator(parameters.Credentials, parameters.AllowBasicAuthentication));
            connection.SetReadTimeout(parameters.KeepConnectionTimeout);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return connection.ReadStream(buffer, offset, count, () => ended, parameters.Uri);
        }

        public void EndStreaming()
        {
            ended = true;
            connection?.Dispose();
        }

        public void AbortStreaming()
        {
            EndStreaming();
        }

        public void Dispose()
        {
            EndStreaming();
        }
    }
}
