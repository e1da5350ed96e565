// Part of the camera stand-in: the camera's multicast DNS (Bonjour) answer. Asked for the pointer
// record (PTR) of a video service ("_...-video._tcp.local"), it answers the asker with its service:
// the pointer, its port (SRV), its MAC address (TXT "macaddress=") and its address (A).
// Started with --mdns; it needs a multicast route on the interface (a network namespace's lo).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
    internal static class MdnsResponder
    {
        private const int Port = 5353;
        private const ushort TypePtr = 12;
        private static readonly IPAddress Group = IPAddress.Parse("224.0.0.251");

        public static void Start(CameraSettings settings)
        {
            var socket = new UdpClient(AddressFamily.InterNetwork);
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Bound to the group, so only what is sent to the group arrives, not what is sent to
            // an asker bound to the same port.
            socket.Client.Bind(new IPEndPoint(Group, Port));
            socket.JoinMulticastGroup(Group, settings.Address);
            new Thread(() => Serve(socket, settings)) { IsBackground = true }.Start();
            Console.WriteLine("mDNS answering on {0}", settings.Address);
        }

        private static void Serve(UdpClient socket, CameraSettings settings)
        {
            while (true)
            {
                var asker = new IPEndPoint(IPAddress.Any, 0);
                var query = socket.Receive(ref asker);
                var name = ReadPtrQuestion(query);
                if (name != null)
                {
                    var answer = Answer(name, settings);
                    socket.Send(answer, answer.Length, asker);
                }
            }
        }

        /// <summary>
        /// The labels of the first question if it is a query for the PTR record of a video
        /// service over TCP in the local domain; else null.
        /// </summary>
        private static List<string> ReadPtrQuestion(byte[] query)
        {
            if (query.Length < 17 || (query[2] & 0x80) != 0 || query[4] != 0 || query[5] == 0)
            {
                return null;
            }

            var labels = new List<string>();
            var i = 12;
            while (i < query.Length && query[i] != 0)
            {
                if (i + 1 + query[i] > query.Length)
                {
                    return null;
                }

                labels.Add(Encoding.ASCII.GetString(query, i + 1, query[i]));
                i += 1 + query[i];
            }

            var isVideoService = labels.Count == 3 && labels[0].StartsWith("_", StringComparison.Ordinal) && labels[0].EndsWith("-video", StringComparison.Ordinal)
                                 && labels[1] == "_tcp" && labels[2] == "local";
            return isVideoService && i + 3 < query.Length && (query[i + 1] << 8 | query[i + 2]) == TypePtr ? labels : null;
        }

        private static byte[] Answer(List<string> service, CameraSettings settings)
        {
            var instance = new[] { "CameraStandIn" }.Concat(service).ToList();
            var host = new List<string> { "camerastandin", "local" };
            var packet = new List<byte>
            {
                0, 0,       // transaction id
                0x84, 0,    // response, authoritative
                0, 0,       // questions
                0, 1,       // answers: the pointer
                0, 0,       // authority records
                0, 3,       // additional records: port, text and address
            };
            AddRecord(packet, service, TypePtr, 0x0001, Name(instance));
            var port = new List<byte> { 0, 0, 0, 0, (byte)(settings.Port >> 8), (byte)settings.Port };
            port.AddRange(Name(host));
            AddRecord(packet, instance, 33, 0x8001, port);
            var text = Encoding.ASCII.GetBytes("macaddress=" + VapixParameters.SerialNumber);
            AddRecord(packet, instance, 16, 0x8001, new[] { (byte)text.Length }.Concat(text));
            AddRecord(packet, host, 1, 0x8001, settings.Address.GetAddressBytes());
            return packet.ToArray();
        }

        private static void AddRecord(List<byte> packet, List<string> name, ushort type, ushort recordClass, IEnumerable<byte> data)
        {
            var bytes = data.ToArray();
            packet.AddRange(Name(name));
            packet.AddRange(new[] { (byte)(type >> 8), (byte)type, (byte)(recordClass >> 8), (byte)recordClass });
            packet.AddRange(new byte[] { 0, 0, 0x11, 0x94 }); // time to live: 4500 s
            packet.AddRange(new[] { (byte)(bytes.Length >> 8), (byte)bytes.Length });
            packet.AddRange(bytes);
        }

        private static List<byte> Name(IEnumerable<string> labels)
        {
            var bytes = new List<byte>();
            foreach (var label in labels)
            {
                bytes.Add((byte)label.Length);
                bytes.AddRange(Encoding.ASCII.GetBytes(label));
            }

            bytes.Add(0);
            return bytes;
        }
    }
}
