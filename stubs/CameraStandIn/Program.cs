// Stand-in for an IP camera (a device, not rebuilt): a small HTTP server on the address and port
// given on the command line that answers what the project's code asks of a camera.
// Usage: CameraStandIn.exe <address> <port> <user> <password> [--no-profile-s] [--mpeg4-only] [--mdns]
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CameraStandIn
{
    /// <summary>
    /// Handles a request if it is meant for it; returns false to let the next handler look.
    /// </summary>
    internal delegate bool RequestHandler(HttpRequest request, HttpConnection connection);

    internal static class Program
    {
        public static readonly List<RequestHandler> Handlers = new List<RequestHandler>();

        public static CameraSettings Settings { get; private set; }

        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: CameraStandIn.exe <address> <port> <user> <password> [--no-profile-s] [--mpeg4-only] [--mdns]");
                return 2;
            }

            Settings = new CameraSettings(IPAddress.Parse(args[0]), int.Parse(args[1]), args[2], args[3], new HashSet<string>(args, StringComparer.OrdinalIgnoreCase));
            // Each feature of the camera adds its handlers here.
            Handlers.Add(OnvifSoap.Handle);
            Handlers.Add(VapixParameters.Handle);
            Handlers.AddRange(new RequestHandler[] { StreamRtspTunnel.Handle, StreamMjpeg.Handle });
            StreamRtspTunnel.TrackProviders.Add(StreamMetadataAndRecordings.ProvideTracks);
            if (Settings.Options.Contains("--mdns"))
            {
                MdnsResponder.Start(Settings);
            }

            var listener = new TcpListener(Settings.Address, Settings.Port);
            listener.Start();
            Console.WriteLine("Camera stand-in listening on {0}:{1}", Settings.Address, Settings.Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => HttpConnection.Serve(client)) { IsBackground = true }.Start();
            }
        }
    }

    internal sealed class CameraSettings
    {
        public CameraSettings(IPAddress address, int port, string user, string password, ISet<string> options)
        {
            Address = address;
            Port = port;
            User = user;
            Password = password;
            Options = options;
        }

        public IPAddress Address { get; }

        public int Port { get; }

        public string User { get; }

        public string Password { get; }

        public ISet<string> Options { get; }

        /// <summary>
        /// The root every URL that the camera hands out starts with.
        /// </summary>
        public string BaseUrl => "http://" + Address + ":" + Port;
    }
}
