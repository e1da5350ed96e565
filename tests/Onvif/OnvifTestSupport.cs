/*
 * Supplies what the ONVIF tests run against. OnvifContainer builds a dependency container the way
 * a caller would. OnvifStandIn owns a Net.StandIn on loopback and hands out OnvifDevice values
 * that point at it. RefusingDevice is a small in-process HTTP listener that rejects every request.
 * Tests resolve services from the container and call them with devices from the other two.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Telvonex.DependencyInjection;
using Telvonex.Onvif;

namespace Tests.Onvif
{
    /// <summary>
    /// The container as a caller of Telvonex.Onvif builds it.
    /// </summary>
    internal static class OnvifContainer
    {
        public static IServiceResolver Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterAllTypesInAssemblies("Telvonex.Onvif");
            return builder.Build();
        }
    }

    /// <summary>
    /// The camera stand-in on 127.0.0.1 and a port of the test class's own, user admin / secret;
    /// killed on dispose.
    /// </summary>
    public abstract class OnvifStandIn : IDisposable
    {
        private readonly Net.StandIn standIn;

        /// <summary>
        /// Each subclass passes its own fixed port, options go to Net.StandIn unchanged, and the
        /// account is always admin / secret.
        /// </summary>
        protected OnvifStandIn(int port, params string[] options)
        {
            Port = port;
            standIn = new Net.StandIn("127.0.0.1", port, "admin", "secret", options);
        }

        public int Port { get; }

        public OnvifDevice Device(string user = "admin", string password = "secret")
        {
            return new OnvifDevice("127.0.0.1", Port, user == null ? null : new NetworkCredential(user, password));
        }

        public void Dispose()
        {
            standIn.Dispose();
        }
    }

    /// <summary>
    /// A device on a free loopback port that answers every request with a digest challenge (401)
    /// and keeps the Authorization header each request came with (null when none).
    /// </summary>
    internal sealed class RefusingDevice : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which can be read through Port once Start has
        /// run.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The serving thread writes this list and the test reads it, so both sides take the lock,
        /// and the getter hands out a copy.
        /// </summary>
        private readonly List<string> authorizations = new List<string>();

        public RefusingDevice()
        {
            listener.Start();
            // A background thread does not keep the test process alive. It serves one connection
            // at a time.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public IReadOnlyList<string> Authorizations
        {
            get
            {
                lock (authorizations)
                {
                    return authorizations.ToList();
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes Serve's pending or next accept throw, and the catch
            // blocks there end the thread quietly.
            listener.Stop();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Each connection carries one request, which is answered and then closed,
                    // matching Connection: close in the reply.
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        // authorization stays null when no Authorization header comes, and that
                        // null is what the anonymous-call test checks for. If the header repeats,
                        // the last one wins.
                        string line, authorization = null;
                        var length = 0;
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            if (line.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                            {
                                // 14 is the length of "Authorization:" and 15 is the length of
                                // "Content-Length:", so only the header value is kept.
                                authorization = line.Substring(14).Trim();
                            }
                            else if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            {
                                length = int.Parse(line.Substring(15).Trim());
                            }
                        }

                        // Reads and drops the body so that the whole request is consumed before
                        // the reply. With no Content-Length, length stays 0 and nothing is read.
                        reader.ReadBlock(new char[length], 0, length);
                        lock (authorizations)
                        {
                            authorizations.Add(authorization);
                        }

                        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"test\", qop=\"auth\", nonce=\"abc\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
