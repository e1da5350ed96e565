/*
 * Opens TCP connections to a device, optionally from a chosen local interface and over TLS, and
 * sends requests whose replies are read through one 64 KB buffer. MessageHead holds a parsed
 * status line and headers. ReadLine and ReadHead take the head from the buffer, and Read,
 * ReadExactly and ReadStream then take the following bytes from that same buffer, so a reply must
 * be read wholly through this class. Open ties this to HttpAuthenticator: it connects and sends a
 * GET, and after a first 401 that the authenticator can answer, it tries again on a new
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Telvonex.MediaStreaming.RtspClient.HttpConnection
{
    /// <summary>
    /// The status line and headers of an HTTP or RTSP reply.
    /// </summary>
    internal sealed class MessageHead
    {
        public int StatusCode { get; set; }

        public string StatusLine { get; set; }

        /// <summary>
        /// A list rather than a dictionary keeps repeated headers, such as several WWW-Authenticate
        /// challenges, in reply order.
        /// </summary>
        public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

        public string Header(string name)
        {
            // Returns the first header with this name, compared without case, or null if there is
            // none.
            return Headers.Where(header => string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase)).Select(header => header.Value).FirstOrDefault();
        }

        public int ContentLength
        {
            get
            {
                int length;
                // A missing or non-numeric Content-Length counts as 0.
                return int.TryParse(Header("Content-Length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out length) ? length : 0;
            }
        }
    }

    /// <summary>
    /// One connection of a stream to the device: made from the configured network interface,
    /// over TLS for https, with the idle timeout on every read. Reads are buffered, so lines of
    /// a message head and the bytes after it can be read in turn.
    /// </summary>
    internal sealed class HttpStreamConnection : IDisposable
    {
        private readonly TcpClient client;
        private readonly Stream stream;
        /// <summary>
        /// The bytes from position up to length have been received but not yet consumed. Fill
        /// refills the buffer only once they are used up.
        /// </summary>
        private readonly byte[] buffer = new byte[64 * 1024];
        private int position;
        private int length;

        private HttpStreamConnection(TcpClient client, Stream stream)
        {
            this.client = client;
            this.stream = stream;
        }

        /// <summary>
        /// Opens a connection and sends a request to the uri with the login the authenticator
        /// holds; on a 401 it learns the device's challenge and tries once more. Returns the
        /// connection with the reply head read; throws a MediaException for any reply but 200.
        /// </summary>
        public static HttpStreamConnection Open(Uri uri, HttpConnectionConfiguration configuration, HttpAuthenticator authenticator, params string[] headers)
        {
            // At most two requests are made, the second only after a first 401 that the
            // authenticator could answer. Any other outcome returns or throws on the same attempt.
            for (var attempt = 0; ; attempt++)
            {
                var connection = Connect(uri, configuration);
                try
                {
                    connection.WriteRequest("GET", uri, configuration, authenticator, headers);
                    var reply = connection.ReadHead();
                    if (reply.StatusCode == 401 && attempt == 0 && authenticator.Challenge(reply))
                    {
                        // The old connection is closed, and the retry uses a new one.
                        connection.Dispose();
                        continue;
                    }

                    if (reply.StatusCode == 401)
                    {
                        throw new MediaException("The device refused the login at {0}: {1}", uri, reply.StatusLine);
                    }

                    if (reply.StatusCode != 200)
                    {
                        throw new MediaException("The device answered {0}: {1}", uri, reply.StatusLine);
                    }

                    return connection;
                }
                catch
                {
                    // On any failure the connection is closed here. On success, the caller owns it
                    // and must dispose it.
                    connection.Dispose();
                    throw;
                }
            }
        }

        public static HttpStreamConnection Connect(Uri uri, HttpConnectionConfiguration configuration)
        {
            // With an interface id, the socket is bound to that interface's first IPv4 address.
            // Port 0 lets the system pick the local port.
            var client = configuration.InterfaceId == null ? new TcpClient() : new TcpClient(new IPEndPoint(GetInterfaceAddress(configuration.InterfaceId), 0));
            try
            {
                // The connect wait is bounded by IdleTimeout. On a timeout a MediaException is
                // thrown, and the general catch below closes the client before it propagates.
                if (!client.ConnectAsync(uri.Host, uri.Port).Wait(Milliseconds(configuration.IdleTimeout)))
                {
                    throw new MediaException("Could not connect to {0} within {1}.", uri, configuration.IdleTimeout);
                }

                // The same timeout then applies to each socket read.
                client.ReceiveTimeout = Milliseconds(configuration.IdleTimeout);
                Stream stream = client.GetStream();
                if (uri.Scheme == Uri.UriSchemeHttps)
                {
                    // For https, the stream is wrapped in TLS with the configured certificate
                    // callback, using the URI host as the server name.
                    var ssl = new SslStream(stream, false, configuration.RemoteCertificateValidationCallback);
                    ssl.AuthenticateAsClient(uri.Host);
                    stream = ssl;
                }

                return new HttpStreamConnection(client, stream);
            }
            catch (AggregateException e)
            {
                client.Close();
                throw new MediaException(string.Format(CultureInfo.InvariantCulture, "Could not connect to {0}.", uri), e.InnerException);
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
        }

        public void WriteRequest(string method, Uri uri, HttpConnectionConfiguration configuration, HttpAuthenticator authenticator, params string[] headers)
        {
            var head = new StringBuilder();
            // The request target is the path and query. The same text is given to the
            // authenticator, so the digest uri matches the request line.
            head.Append(method).Append(' ').Append(uri.PathAndQuery).Append(" HTTP/1.1\r\n");
            head.Append("Host: ").Append(uri.Authority).Append("\r\n");
            head.Append("User-Agent: ").Append(configuration.UserAgent).Append("\r\n");
            var authorization = authenticator.GetAuthorization(method, uri.PathAndQuery);
            if (authorization != null)
            {
                head.Append("Authorization: ").Append(authorization).Append("\r\n");
            }

            // Extra headers are whole "Name: value" lines, written as given.
            foreach (var header in headers)
            {
                head.Append(header).Append("\r\n");
            }

            // The empty line ends the head; no body is sent.
            Write(Encoding.ASCII.GetBytes(head.Append("\r\n").ToString()));
        }

        public void Write(byte[] data)
        {
            // Locking on the stream keeps writes from different threads from interleaving their
            // bytes.
            lock (stream)
            {
                stream.Write(data, 0, data.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads a status line and headers up to the empty line.
        /// </summary>
        public MessageHead ReadHead()
        {
            var head = new MessageHead { StatusLine = ReadLine() };
            var parts = head.StatusLine.Split(' ');
            int statusCode;
            // The status code is the second space-separated field, so "RTSP/1.0 401 Unauthorized"
            // gives 401. A line without a numeric second field is rejected.
            if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out statusCode))
            {
                throw new MediaException("Unexpected reply from the device: {0}", head.StatusLine);
            }

            head.StatusCode = statusCode;
            string line;
            // Headers are read up to the empty line. Lines with no colon after a name are skipped.
            while ((line = ReadLine()).Length > 0)
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    head.Headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
                }
            }

            return head;
        }

        public string ReadLine()
        {
            var line = new StringBuilder();
            while (true)
            {
                // End of stream in the middle of a head is an error, not an empty line.
                if (position == length && Fill() == 0)
                {
                    throw new MediaException("The device closed the connection.");
                }

                var b = buffer[position++];
                if (b == '\n')
                {
                    // Lines may end in "\r\n" or "\n"; the trailing '\r' is removed.
                    return line.ToString().TrimEnd('\r');
                }

                // Each byte becomes one char, so bytes above 127 are not decoded as UTF-8.
                line.Append((char)b);
            }
        }

        public byte[] ReadExactly(int count)
        {
            var data = new byte[count];
            // The loop is needed because Read returns at most the bytes already buffered. A count
            // of 0 returns an empty array without reading.
            for (var offset = 0; offset < count;)
            {
                var read = Read(data, offset, count - offset);
                if (read == 0)
                {
                    throw new MediaException("The device closed the connection.");
                }

                offset += read;
            }

            return data;
        }

        public int Read(byte[] target, int offset, int count)
        {
            if (position == length && Fill() == 0)
            {
                return 0;
            }

            // Serves only what is already buffered, so a call can return fewer bytes than asked
            // for. A return of 0 means the stream ended.
            var read = Math.Min(count, length - position);
            Buffer.BlockCopy(buffer, position, target, offset, read);
            position += read;
            return read;
        }

        /// <summary>
        /// Reads the media of a stream that its source may end from another thread: once ended, a
        /// failed or empty read gives 0; before that, either is a MediaException naming the source.
        /// </summary>
        public int ReadStream(byte[] target, int offset, int count, Func<bool> isEnded, Uri source)
        {
            int read;
            try
            {
                read = Read(target, offset, count);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // isEnded is checked after the failure, so a read cut off once the source was
                // ended returns 0 instead of throwing.
                if (isEnded())
                {
                    return 0;
                }

                throw new MediaException(string.Format(CultureInfo.InvariantCulture, "Streaming from {0} failed.", source), e);
            }

            // A close by the device counts as the end only if the source was already ended.
            if (read == 0 && !isEnded())
            {
                throw new MediaException("The device {0} closed the stream.", source);
            }

            return read;
        }

        public void SetReadTimeout(TimeSpan timeout)
        {
            client.ReceiveTimeout = Milliseconds(timeout);
        }

        public void Dispose()
        {
            stream.Dispose();
            client.Close();
        }

        private static int Milliseconds(TimeSpan timeout)
        {
            // A timeout of int.MaxValue milliseconds or more becomes -1, which both Wait and the
            // socket take as no timeout.
            return timeout.TotalMilliseconds >= int.MaxValue ? -1 : (int)timeout.TotalMilliseconds;
        }

        private static IPAddress GetInterfaceAddress(string interfaceId)
        {
            // Takes the first IPv4 unicast address of the interface whose Id matches. An interface
            // with only IPv6 addresses is rejected.
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(networkInterface => networkInterface.Id == interfaceId)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .FirstOrDefault(candidate => candidate.AddressFamily == AddressFamily.InterNetwork);
            if (address == null)
            {
                throw new MediaException("No network interface {0} with an IPv4 address.", interfaceId);
            }

            return address;
        }

        private int Fill()
        {
            // Fill is called only when the buffer is used up, so overwriting it loses nothing. A
            // length of 0 marks the end of the stream.
            position = 0;
            length = stream.Read(buffer, 0, buffer.Length);
            return length;
        }
    }
}
