/*
 * Receives SSDP datagrams on one shared UDP client and raises PacketReceived for each one that
 * parses as the configured packet type. It also sends packets and manages multicast membership on
 * that same client. StartReceivingPackets starts two background threads. The receive thread blocks
 * on udpClient.Receive, pushes each datagram onto a concurrent queue and signals an
 * AutoResetEvent; the processing thread wakes on that signal, drains the queue, parses each
 * datagram and raises the event. The volatile isDisposed flag is the stop signal for both loops:
 * Dispose sets it, wakes the processor and waits for both threads. Every public method other than
 * Dispose, and LocalIPEndpoint, throws ObjectDisposedException once it is set.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Telvonex.Net.Ssdp.Private.Common;
using Telvonex.Core.Logging;

namespace Telvonex.Net.Ssdp.Private.Common
{
    /// <summary>
    /// This class is complicated because it is used both for sending and recieving from server and client.
    /// Since Client can support both sending and receiving packets at the same time we need to have seperate 
    /// receive thread and a packet processing thread, in order not to block when packet is being sent.
    /// </summary>
    internal class SsdpClient : ISsdpClient
    {
        /// <summary>
        /// Upper bound on queued datagrams; the receive thread drops the oldest one whenever a new
        /// enqueue pushes the count above it.
        /// </summary>
        private const int MaxPacketQueueSize = 5000;
        private readonly ISharedUdpClient udpClient;
        private readonly IPAddress subnetMask;
        private readonly SsdpPacketType receivePacketType;
        /// <summary>
        /// Volatile, so each thread's loop condition sees the write made by Dispose on another
        /// thread instead of a cached value.
        /// </summary>
        private volatile bool isDisposed;
        private Thread packetProcessor;
        private Thread receiveThread;
        /// <summary>
        /// The receive thread is the only producer and the processing thread the only consumer,
        /// apart from the oldest-item trimming done by the receive thread on overflow.
        /// </summary>
        private readonly ConcurrentQueue<UdpReceivedData> packetsToProcess = new ConcurrentQueue<UdpReceivedData>();
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne and then resets. A Set with no waiter stays
        /// signalled until the next wait, so a packet queued between a drain and the next wait is
        /// not missed.
        /// </summary>
        private readonly AutoResetEvent packetsAvailable = new AutoResetEvent(false);
		private readonly ILog log = Log.Create("DeviceDiscovery");
        
        public SsdpClient(ISharedUdpClient udpClient, IPAddress subnetMask, SsdpPacketType receivePacketType)
        {
            this.udpClient = udpClient;
            this.subnetMask = subnetMask;
            this.receivePacketType = receivePacketType;

            //Need to assign an empty event handler here since event was never assigned in
            //case it was not subscribed on.
            PacketReceived += (a, e) => { };
        }

        public IPEndPoint LocalIPEndpoint
        {
            get
            {
                AssertIsNotDisposed();
                return udpClient.LocalIPEndpoint;
            }
        }

        public event EventHandler<SsdpPacketReceivedEventArgs> PacketReceived;

        /// <summary>
        /// Starts the processor before the receiver so the consumer already exists when the first
        /// datagram is queued. Both are background threads, so they do not keep the process alive,
        /// and both names share one Guid so a pair can be matched in logs.
        /// </summary>
        public void StartReceivingPackets()
        {
            AssertIsNotDisposed();
		    log.Info("Start receive on address " + udpClient.LocalIPEndpoint.Address);
            var uniqueRunId = Guid.NewGuid();
            packetProcessor = new Thread(ProcessPacketThread);
            packetProcessor.IsBackground = true;
            packetProcessor.Name = packetProcessor.ManagedThreadId + "_SsdpClientEvent_" + udpClient.LocalIPEndpoint.Address + "_" + uniqueRunId;
            packetProcessor.Start();

            receiveThread = new Thread(ReceivePacketsThread);
            receiveThread.IsBackground = true;
            // Gives the receive loop precedence over the processing thread when both are runnable.
            receiveThread.Priority = ThreadPriority.AboveNormal;
            receiveThread.Name = receiveThread.ManagedThreadId + "_SsdpClientReceive_" + udpClient.LocalIPEndpoint.Address + "_" + uniqueRunId;
            receiveThread.Start();
        }

        public void SendPacket(SsdpPacket packet)
        {
            AssertIsNotDisposed();
            var datagram = packet.ConvertToBytePacket();
            udpClient.Send(datagram, datagram.Length, packet.DestinationIPEndPoint);
        }

        public void JoinMulticastGroup(int searchPacketsTimeToLive, IPAddress multicastAddress)
        {
            AssertIsNotDisposed();
            // Goes through LocalIPEndpoint, which repeats the disposal check, and joins on this
            // client's own local address.
            udpClient.JoinMulticastGroup(multicastAddress, LocalIPEndpoint.Address, searchPacketsTimeToLive);
        }

        public void DropMulticastGroup(IPAddress multicastAddress)
        {
            AssertIsNotDisposed();
            udpClient.DropMulticastGroup(multicastAddress);
        }

        public void SetIPMulticastTimeToLive(int searchPacketsTimeToLive)
        {
            AssertIsNotDisposed();
            udpClient.SetIPMulticastTimeToLive(searchPacketsTimeToLive);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The thread shutdown runs only once, guarded by isDisposed. The UDP client is disposed
        /// first, then the processing thread and the receive thread are each given up to five
        /// seconds to exit before the wait event is closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && udpClient != null)
            {
                try
                {
                    udpClient.Dispose();
                }
                catch (SocketException e)
                {
                    log.Warn("Error disposing udp client {0}", e);
                }
            }

            if (!isDisposed)
            {
                isDisposed = true;

                // Wakes the processing thread so it rechecks isDisposed at once rather than after
                // its five-second wait timeout.
                packetsAvailable.Set();
                
                if (packetProcessor == null)
                {
                    log.Warn("Disposing before processor was started");
                }
                else if (!packetProcessor.Join(TimeSpan.FromSeconds(5)))
                {
                    log.Warn("Timeout when waiting for processor to finish");
                }


                if (receiveThread == null)
                {
                    log.Warn("Disposing before receiver was started");
                }
                else if (!receiveThread.Join(TimeSpan.FromSeconds(5)))
                {
                    log.Warn("Timeout when waiting for receiver to finish");
                }
                packetsAvailable.Close();
            }
        }

        private void AssertIsNotDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("SsdpClient");
            }
        }

        private void ReceivePacketsThread()
        {
            while (!isDisposed)
            {
                try
                {
                    var receivedPacket = udpClient.Receive();
                    log.Trace("SSDP device: {0}", receivedPacket.RemoteSender.Address);
                    // Example: with 5000 packets queued, the 5001st raises Count to 5001, so the
                    // oldest packet is dequeued and discarded, leaving 5000.
                    packetsToProcess.Enqueue(receivedPacket);
                    //Safeguard: clear out processing queue if it has grown too large.
                    if (packetsToProcess.Count > MaxPacketQueueSize)
                    {
                        log.Error("Packet processing queue exceed maximum value - removing oldest");
                        UdpReceivedData removedData;
                        packetsToProcess.TryDequeue(out removedData);
                    }
                    // Set after any trimming, so the processor is woken once per received
                    // datagram.
                    packetsAvailable.Set();
                }
                catch (ObjectDisposedException)
                {
                    log.Info("Socket was closed while receiving, stopping receiving.");
                    break;
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.Interrupted
                        || e.SocketErrorCode == SocketError.Shutdown)
                    {
                        log.Info("Socket was closed while receiving, stopping receiving.");
                        break;
                    }
                    
                    if (e.SocketErrorCode == SocketError.AddressNotAvailable)
                    {
                        log.Warn("AddressNotAvailable, for : " + udpClient.LocalIPEndpoint);
                    }
                    else
                    {
                        log.Error("Unexpected error while receiving. {0}", e);
                    }
                }
            }
        }

        private void ProcessPacketThread()
        {
            // Wakes on a signal or after five seconds at most, then drains everything queued.
            // isDisposed is checked per packet, so disposal stops processing even if packets are
            // still left in the queue.
            while (!isDisposed)
            {
                //Waits highest 5 seconds before checking if queue is not empty.
                packetsAvailable.WaitOne(TimeSpan.FromSeconds(5));
                while (packetsToProcess.Any() && !isDisposed)
                {
                    UdpReceivedData receivedData = null;
                    // TryDequeue guards against the item having already been removed by the
                    // receive thread's overflow trimming.
                    if (packetsToProcess.TryDequeue(out receivedData))
                    {
                        ParsePacketAndSendEvent(receivedData);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes with SsdpEncoding and drops empty or unparseable text. It then stamps the local
        /// endpoint as destination and the remote sender as source, and raises PacketReceived on
        /// the processing thread.
        /// </summary>
        private void ParsePacketAndSendEvent(UdpReceivedData udpData)
        {
            var packetString = SsdpConstants.SsdpEncoding.GetString(udpData.ReceivedData);

            if (string.IsNullOrEmpty(packetString))
            {
                log.Warn("Empty packet received from {0}", udpData.RemoteSender);
                return;
            }

            var packet = ExtractPacket(packetString);
            
            if (packet == null)
            {
                return;
            }
            
            packet.DestinationIPEndPoint = udpClient.LocalIPEndpoint;
            packet.SourceIPEndPoint = udpData.RemoteSender;

            var connectionInfo = new SsdpDeviceConnectionInfo(udpData.RemoteSender, udpClient.LocalIPEndpoint, subnetMask,
                                                              null, false, false);
            var args = new SsdpPacketReceivedEventArgs(packet, connectionInfo);
            // Invoked without a null check, relying on the handler added in the constructor.
            // Subscribers run on the processing thread, so a slow handler holds up every later
            // queued packet.
            PacketReceived(this, args);
        }

        /// <summary>
        /// Picks the parser from the receivePacketType given at construction. An unknown type is
        /// logged and yields null, which ParsePacketAndSendEvent treats like an unparseable packet
        /// and drops.
        /// </summary>
        private SsdpPacket ExtractPacket(string packetString)
        {
            switch (receivePacketType)
            {
                case SsdpPacketType.Notify:
                    return SsdpPacketParser.ParseNotifyPacket(packetString);
                case SsdpPacketType.Search:
                    return SsdpPacketParser.ParseSearchPacket(packetString);
                case SsdpPacketType.SearchResponse:
                    return SsdpPacketParser.ParseSearchResponsePacket(packetString);
                default:
                    log.Error("Unknown listening packet type: " + receivePacketType);
                    return null;
            }
        }
    }
}
