/*
 * Listens for mDNS multicast traffic on one local interface address and turns each parsed packet
 * into DeviceDiscovered events. Start binds a UdpClient, joins the multicast group and launches
 * two long-running loops that share a BlockingCollection. ReceiveAnnouncements reads datagrams
 * into the collection, and ProcessData drains it through the parser. Stop closes the socket, which
 * breaks the receive loop and marks the collection complete; Stop then waits for the processing
 * loop to finish. RequestAnnouncementAsync is valid only between Start and Stop, and multicasts a
 * fixed query packet three times to prompt devices to answer.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;

namespace Telvonex.Net.Discovery.Private.Protocol.Bonjour
{
    /// <summary>
    /// Used to receive bonjour announcement packages
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "The udpClient is disposed in the Stop method")]
    internal class BonjourReceiver : IDiscoveryProtocol
    {
        private const int BonjourPort = 5353;
        /// <summary>
        /// RequestAnnouncementAsync sends the query this many times with AnnouncementDelay between
        /// sends, so 3 sends span about 2 seconds.
        /// </summary>
        private const int AnnouncementCount = 3;
        private static readonly IPAddress BonjourMulticastAddress = IPAddress.Parse("224.0.0.251");
        private static readonly IPEndPoint AnnounceEndPoint = new IPEndPoint(BonjourMulticastAddress, BonjourPort);
        private static readonly TimeSpan AnnouncementDelay = TimeSpan.FromSeconds(1);

        // Ask for all _telvonex-video._tcp.local services (PTR request):
        private static readonly byte[] AnnounceRequestPacket =
        {
            0, 0,                                     // Transaction ID
            0, 0,                                     // Flags
            0, 1,                                     // Number of Questions
            0, 0,                                     // Number of Answers
            0, 0,                                     // Number of Authority RRs
            0, 0,                                     // Number of Additional RRs
            11, (byte)'_', (byte)'a', (byte)'x', (byte)'i', (byte)'s', (byte)'-', (byte)'v', (byte)'i', (byte)'d', (byte)'e', (byte)'o',
            4, (byte)'_', (byte)'t', (byte)'c', (byte)'p',
            5, (byte)'l', (byte)'o', (byte)'c', (byte)'a', (byte)'l',
            0,                                        // Name (0 = root)
            0, 12,                                    // Type ("PTR")
            0, 1,                                     // Class ("IN")
        };

        private readonly string networkInterfaceId;
        private readonly IBonjourParser parser;
        private readonly int receivePort;

        private readonly ILog log = Log.Create("DeviceDiscovery");

        /// <summary>
        /// Static, so the parse failure count is shared by every receiver in the process; it only
        /// decides how loudly TryParseBonjourPacket logs.
        /// </summary>
        private static int bonjourParseFailureCount;

        /// <summary>
        /// Created anew by each Start and closed by Stop; ReceiveAnnouncements and
        /// SendAnnouncementAsync use it from worker threads.
        /// </summary>
        private UdpClient udpClient;
        /// <summary>
        /// ReceiveAnnouncements keeps reading only while this is true, so it is set before the
        /// loops start and cleared by Stop only after processing has ended.
        /// </summary>
        private bool isStarted;
        private Task processDataTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="BonjourReceiver"/> class.
        /// </summary>
        /// <param name="parser">
        /// The parser to convert udp packages to Bonjour devices.
        /// </param>
        /// <param name="networkInterfaceId">
        /// The network interface to listen for announcements on
        /// </param>
        /// <param name="ipAddress">
        /// The IpAddress of the network interace to listen on.
        /// </param>
        /// <param name="receivePort">
        /// The port to listen on for incomming Bonjour packets.
        /// If the port is not available then a random port number will be used instead.
        /// </param>
        public BonjourReceiver(
            IBonjourParser parser, string networkInterfaceId, UnicastIPAddressInformation ipAddress, int receivePort)
        {
            // Null or whitespace interface ids and a null parser or address are rejected;
            // receivePort is taken as given because Start falls back to a free port when binding
            // to it fails.
            Parameter.RequiresNotNullOrWhiteSpace(networkInterfaceId);
            Parameter.RequiresNotNull(parser);
            Parameter.RequiresNotNull(ipAddress);
            this.networkInterfaceId = networkInterfaceId;
            this.parser = parser;
            this.receivePort = receivePort;
            IpAddress = ipAddress;

            // A no-op subscriber keeps DeviceDiscovered from ever being null, so
            // RaiseDiscoveredDeviceEvent invokes it without a check.
            DeviceDiscovered += (a, e) => { };
        }

        /// <inheritdoc />
        public event EventHandler<DiscoveredDeviceEventArgs> DeviceDiscovered;

        /// <inheritdoc />
        public event EventHandler<DiscoveredDeviceEventArgs> DeviceLeftNetwork;

        /// <inheritdoc />
        public UnicastIPAddressInformation IpAddress { get; private set; }

        /// <inheritdoc />
        public bool Start()
        {
            // Start and Stop must alternate; a second Start without a Stop throws.
            if (isStarted)
            {
                throw new InvalidOperationException("The receiver is already started");
            }

            try
            {
                udpClient = new UdpClient();
                // 200 * 1000 gives a 200,000-byte receive buffer, so datagrams can queue in the
                // socket while ProcessData is busy.
                udpClient.Client.ReceiveBufferSize = 200 * 1000;
                // ReuseAddress only takes effect if set before Bind; it lets this socket share the
                // port with other sockets on the host.
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                try
                {
                    udpClient.Client.Bind(new IPEndPoint(IpAddress.Address, receivePort));
                }
                catch (SocketException)
                {
                    log.Warn("Failed to bind {0} to port {1}, trying to find an available port", IpAddress.Address, receivePort);
                    // Port 0 lets the operating system choose a free port, so a port held
                    // elsewhere costs only the requested port number, not the receiver.
                    udpClient.Client.Bind(new IPEndPoint(IpAddress.Address, 0));
                }

                // Passing the local address selects the interface on which the group's traffic is
                // received.
                udpClient.JoinMulticastGroup(BonjourMulticastAddress, IpAddress.Address);
                log.Info("Start listening on {0}", udpClient.Client.LocalEndPoint);

                var packetsToProcess = new BlockingCollection<byte[]>();
                // Must be true before the loops start, because ReceiveAnnouncements checks it
                // before its first read.
                isStarted = true;

                // The receive task is not kept; its end reaches ProcessData through
                // CompleteAdding.
                LongRunningTask.Run(() => ReceiveAnnouncements(packetsToProcess)).FailOnFaulted();
                // The collection is disposed only after ProcessData returns, since both loops use
                // it until then.
                processDataTask = LongRunningTask.Run(() => ProcessData(packetsToProcess)).Finally(packetsToProcess.Dispose);
            }
            catch (SocketException ex)
            {
                log.Warn(
                    "Failed to initialize the udp client on interface {0} with errorcode {1}({2}): {3}",
                    IpAddress.Address, ex.ErrorCode, ex.SocketErrorCode, ex.Message);
                // A socket call failed before isStarted was set, so the client is closed and Start
                // returns false instead of throwing.
                udpClient.Close();
            }
            catch (ObjectDisposedException ex)
            {
                log.Warn("Receiver disposed before initializing the udp client {0}", ex);
            }

            return isStarted;
        }

        /// <inheritdoc />
        public void Stop()
        {
            // Calling Stop without a successful Start throws.
            if (!isStarted)
            {
                throw new InvalidOperationException("The receiver is not started");
            }

            try
            {
                // Closing the client is what ends the blocking Receive in ReceiveAnnouncements;
                // without it the collection is never completed and the Wait below would block.
                udpClient.DropMulticastGroup(BonjourMulticastAddress);
                udpClient.Close();
            }
            catch (SocketException ex)
            {
                log.Debug("Problems when closing udp client {0}", ex);
                // Leaving the group failed (the interface went away); close anyway so Receive ends.
                udpClient.Close();
            }

            // Returns only after ProcessData has drained the queued packets, so no
            // DeviceDiscovered event is raised after Stop returns.
            processDataTask.Wait();
            isStarted = false;
        }

        /// <inheritdoc />
        public async Task RequestAnnouncementAsync()
        {
            if (!isStarted)
            {
                throw new InvalidOperationException("The receiver is must be started before requesting announcements");
            }

            try
            {
                // The first query goes out at once and the loop adds AnnouncementCount - 1 more,
                // each after AnnouncementDelay: with 3 and 1 second, sends happen at about 0, 1
                // and 2 seconds.
                await SendAnnouncementAsync();

                for (int i = 1; i < AnnouncementCount; i++)
                {
                    await TaskEx.Delay(AnnouncementDelay);
                    await SendAnnouncementAsync();
                }
            }
            catch (SocketException ex)
            {
                // A send error, or a client closed by Stop during the delays, ends the sequence
                // early; the exception is logged and not passed to the caller.
                log.Warn("Announcement requests failed. {0}", ex);
            }
            catch (ObjectDisposedException ex)
            {
                log.Warn("Announcement requests failed. {0}", ex);
            }
        }

        private async Task<int> SendAnnouncementAsync()
        {
            // Runs the blocking UdpClient.Send on a worker task; the caller does not use the
            // returned byte count.
            return await TaskEx.Run(() => udpClient.Send(AnnounceRequestPacket, AnnounceRequestPacket.Length, AnnounceEndPoint));
        }

        private void ReceiveAnnouncements(BlockingCollection<byte[]> packetsToProcess)
        {
            log.Debug("Receive announcements started");
            IPEndPoint senderEndPoint = null;
            try
            {
                while (isStarted)
                {
                    // A fresh endpoint each pass; Receive fills it with the sender, which is used
                    // only in the failure log.
                    senderEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    // Blocks until a datagram arrives or Stop closes the socket.
                    var receivedData = udpClient.Receive(ref senderEndPoint);
                    packetsToProcess.Add(receivedData);
                }
            }
            catch (InvalidOperationException ex)
            {
                log.Warn("Retrieving data from socket failed. {0}", ex);
            }
            catch (SocketException ex)
            {
                // Interrupted and Shutdown are treated as the socket having been closed, the
                // normal way Stop ends this loop; any other code is logged as a receive failure.
                if (ex.SocketErrorCode == SocketError.Interrupted || ex.SocketErrorCode == SocketError.Shutdown)
                {
                    log.Debug("Socket was closed");
                }
                else
                {
                    log.Warn(
                        "Retrieving data from socket failed on interface {0}, sender {1}, {2}",
                        IpAddress, senderEndPoint, ex);
                }
            }
            finally
            {
                // Runs on every exit path; without CompleteAdding, ProcessData would wait in Take
                // forever and Stop would never return.
                packetsToProcess.CompleteAdding();
            }

            log.Debug("Receive announcements completed");
        }

        private void ProcessData(BlockingCollection<byte[]> packetsToProcess)
        {
            log.Debug("Process data started");
            try
            {
                while (!packetsToProcess.IsCompleted)
                {
                    // Take blocks for the next packet; if adding completes while nothing is
                    // queued, it throws InvalidOperationException, which is caught below as the
                    // normal end.
                    var data = packetsToProcess.Take();
                    var device = TryParseBonjourPacket(data);

                    // A device with both Address and LinkLocal set yields two events, one per
                    // endpoint; a null parse result yields none.
                    if (device != null && device.Address != null)
                    {
                        RaiseDiscoveredDeviceEvent(device, device.Address);
                    }

                    if (device != null && device.LinkLocal != null)
                    {
                        RaiseDiscoveredDeviceEvent(device, device.LinkLocal);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                log.Debug("No more data to process {0}", ex);
            }

            log.Debug("Process data completed");
        }

        /// <summary>
        /// Returns null for packets the parser rejects with FormatException; other exceptions are
        /// not caught here.
        /// </summary>
        private BonjourDevice TryParseBonjourPacket(byte[] data)
        {
            try
            {
                return parser.Parse(data);
            }
            catch (FormatException ex)
            {
                var count = Interlocked.Increment(ref bonjourParseFailureCount);
                // Failures 1 to 4 each log a warning, the 5th warns that logging stops, and from
                // the 6th on only trace output is written; for example, the 7th failure across all
                // receivers only traces.
                if (count < 5)
                {
                    log.Warn("Failed to parse bonjour packet. {0}", ex.Message);
                }
                else if (count == 5)
                {
                    log.Warn(
                        "Failed to parse bonjour packet. This problem will not be logged from now on. {0}", ex.Message);
                }
                else
                {
                    log.Trace("Failed to parse bonjour packet. {0}", ex);
                }

                return null;
            }
        }

        private void RaiseDiscoveredDeviceEvent(BonjourDevice device, IPEndPoint address)
        {
            log.Trace("Bonjour announcement received from {0} {1}", device.MacAddress, address);
            // The id is built from the MAC as parsed, while the MAC field is upper-cased with the
            // invariant culture.
            var discoveredDevice = new DiscoveryDevice(
                ApiMode.Vapix,
                new DiscoveryId(device.MacAddress),
                device.MacAddress.ToUpperInvariant(),
                address,
                networkInterfaceId,
                string.Empty);

            DeviceDiscovered(this, new DiscoveredDeviceEventArgs(discoveredDevice));
        }
    }
}
