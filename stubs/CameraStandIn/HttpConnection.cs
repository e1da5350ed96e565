// Part of the camera stand-in: one HTTP/1.1 connection, kept alive between requests, and the
// HTTP digest / basic login the camera asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace CameraStandIn
{
    internal sealed class HttpRequest
    {
        public string Method { get; set; }

        /// <summary>
        /// The path without its query.
        /// </summary>
        public string Path { get; set; }

        public string Query { get; set; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public byte[] Body { get; set; } = new byte[0];

        public string BodyText => Encoding.UTF8.GetString(Body);

        public string Header(string name)
        {
            string value;
            return Headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// The value of one query parameter, or null.
        /// </summary>
        public string QueryValue(string name)
        {
            foreach (var part in (Query ?? string.Empty).Split('&'))
            {
                var pair = part.Split(new[] { '=' }, 2);
                if (pair[0] == name)
                {
                    return pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty;
                }
            }

            return null;
        }
    }

    internal sealed class HttpConnection
    {
        private const string Realm = "CameraStandIn";

        private readonly TcpClient client;

        private HttpConnection(TcpClient client)
        {
            this.client = client;
            Stream = client.GetStream();
        }

        public NetworkStream Stream { get; }

        /// <summary>
        /// Set by a handler that took the connection over (a stream); the request loop then ends.
        /// </summary>
        public bool Detached { get; set; }

        public static void Serve(TcpClient client)
        {
            var connection = new HttpConnection(client);
            try
            {
                HttpRequest request;
                // Requests are served one after another until the client closes or a handler
                // detaches; a "Connection: close" header is ignored here, while an HTTP/1.1 server
                // closes the connection after answering such a request.
                while (!connection.Detached && (request = connection.ReadRequest()) != null)
                {
                    if (!Program.Handlers.Any(handler => handler(request, connection)))
                    {
                        connection.Respond(404, "Not Found", "text/plain", Encoding.ASCII.GetBytes("Not found"));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Reads one line ending in CRLF, or null at the end of the stream.
        /// </summary>
        public string ReadLine()
        {
            var bytes = new List<byte>();
            while (true)
            {
                var b = Stream.ReadByte();
                if (b < 0)
                {
                    return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                }

                if (b == '\n')
                {
                    return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
                }

                bytes.Add((byte)b);
            }
        }

        public void ReadExactly(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var read = Stream.Read(buffer, offset, count);
                if (read <= 0)
                {
                    throw new IOException("Connection closed.");
                }

                offset += read;
                count -= read;
            }
        }

        public void Respond(int status, string reason, string contentType, byte[] body, params string[] headers)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(status).Append(' ').Append(reason).Append("\r\n");
            if (contentType != null)
            {
                head.Append("Content-Type: ").Append(contentType).Append("\r\n");
            }

            head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            foreach (var header in headers)
            {
                head.Append(header).Append("\r\n");
            }

            head.Append("\r\n");
            Write(Encoding.ASCII.GetBytes(head.ToString()));
            Write(body);
        }

        public void Write(byte[] data)
        {
            lock (Stream)
            {
                Stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// True when the request carries the camera user's digest (or, where allowed, basic)
        /// login; else answers 401 with a challenge and returns false.
        /// </summary>
        public bool Authorize(HttpRequest request, bool allowBasic = false)
        {
            if (IsAuthorized(request, allowBasic))
            {
                return true;
            }

            var nonce = Guid.NewGuid().ToString("N");
            var challenges = new List<string> { "WWW-Authenticate: Digest realm=\"" + Realm + "\", qop=\"auth\", nonce=\"" + nonce + "\", algorithm=MD5" };
            if (allowBasic)
            {
                challenges.Add("WWW-Authenticate: Basic realm=\"" + Realm + "\"");
            }

            Respond(401, "Unauthorized", "text/plain", Encoding.ASCII.GetBytes("Unauthorized"), challenges.ToArray());
            return false;
        }

        private static bool IsAuthorized(HttpRequest request, bool allowBasic)
        {
            var settings = Program.Settings;
            var authorization = request.Header("Authorization");
            if (authorization == null)
            {
                return false;
            }

            if (allowBasic && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var login = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                return login == settings.User + ":" + settings.Password;
            }

            if (!authorization.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var fields = ParseDigest(authorization.Substring(7));
            string user, realm, nonce, uri, response;
            // The realm and nonce are taken from the request as sent and are not compared with
            // those of a challenge, so in this stub any nonce passes when the hash matches, unlike
            // a digest server, which accepts only a nonce it issued.
            if (!fields.TryGetValue("username", out user) || !fields.TryGetValue("realm", out realm) || !fields.TryGetValue("nonce", out nonce)
                || !fields.TryGetValue("uri", out uri) || !fields.TryGetValue("response", out response) || user != settings.User)
            {
                return false;
            }

            var ha1 = Md5(user + ":" + realm + ":" + settings.Password);
            var ha2 = Md5(request.Method + ":" + uri);
            string qop, nc, cnonce;
            var expected = fields.TryGetValue("qop", out qop) && fields.TryGetValue("nc", out nc) && fields.TryGetValue("cnonce", out cnonce)
                ? Md5(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2)
                : Md5(ha1 + ":" + nonce + ":" + ha2);
            return string.Equals(expected, response, StringComparison.OrdinalIgnoreCase);
        }

        private static Dictionary<string, string> ParseDigest(string text)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && (text[i] == ' ' || text[i] == ','))
                {
                    i++;
                }

                var equals = text.IndexOf('=', i);
                if (equals < 0)
                {
                    break;
                }

                var name = text.Substring(i, equals - i).Trim();
                i = equals + 1;
                string value;
                if (i < text.Length && text[i] == '"')
                {
                    var end = text.IndexOf('"', i + 1);
                    value = text.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else
                {
                    var end = text.IndexOf(',', i);
                    end = end < 0 ? text.Length : end;
                    value = text.Substring(i, end - i).Trim();
                    i = end;
                }

                fields[name] = value;
            }

            return fields;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        private HttpRequest ReadRequest()
        {
            var requestLine = ReadLine();
            while (requestLine == string.Empty)
            {
                requestLine = ReadLine();
            }

            if (requestLine == null)
            {
                return null;
            }

            var parts = requestLine.Split(' ');
            var target = parts.Length > 1 ? parts[1] : "/";
            var queryStart = target.IndexOf('?');
            var request = new HttpRequest
            {
                Method = parts[0],
                Path = queryStart < 0 ? target : target.Substring(0, queryStart),
                Query = queryStart < 0 ? string.Empty : target.Substring(queryStart + 1),
            };
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine()))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }

            // Only a body announced by Content-Length is read; a chunked body, which an HTTP/1.1
            // server must accept, is not decoded here and stays on the stream.
            int length;
            // A tunnel's POST announces a huge length and never ends: its handler reads the body itself.
            if (int.TryParse(request.Header("Content-Length"), out length) && length > 0 && request.Header("x-sessioncookie") == null)
            {
                request.Body = new byte[length];
                ReadExactly(request.Body, 0, length);
            }

            return request;
        }
    }
}
