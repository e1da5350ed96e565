/*
 * Finds a device's interface in two steps: a TCP connection with a five-second limit, then a
 * search of the local interfaces for the address that connection used. Cancellation closes the
 * socket and surfaces as OperationCanceledException, not as DeviceUnreachableException.
 */
namespace Telvonex.Net.NetworkInterfaceLocator
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Connects to the device's port (both VAPIX and ONVIF are served over TCP) and reads which
    /// local address the system chose for the connection.
    /// </summary>
    internal class NetworkInterfaceLocator : INetworkInterfaceLocator
    {
        /// <summary>
        /// Upper bound for the connection attempt; if it elapses first, the device counts as
        /// unreachable.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

        public async Task<string> GetInterfaceIdAsync(ApiMode apiMode, string address, int port, CancellationToken ct)
        {
            IPAddress localAddress;
            // IPv4 only, so the local address found fits the IPv4 subnet check below; registering
            // Close makes cancellation abort a pending connect.
            using (var client = new TcpClient(AddressFamily.InterNetwork))
            using (ct.Register(client.Close))
            {
                var connect = client.ConnectAsync(address, port);
                // Either the timeout elapsed or the token cancelled the delay; checking the token
                // first makes a cancelled call throw OperationCanceledException instead of
                // reporting the device unreachable.
                if (await Task.WhenAny(connect, Task.Delay(ConnectTimeout, ct)) != connect)
                {
                    ct.ThrowIfCancellationRequested();
                    throw new DeviceUnreachableException("No answer from " + address + ":" + port + " (" + apiMode + ")");
                }

                // A socket closed by cancellation fails here with ObjectDisposedException and a
                // refused connection fails with SocketException; both are checked against the
                // token in the same way.
                try
                {
                    await connect;
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    ct.ThrowIfCancellationRequested();
                    throw new DeviceUnreachableException("No answer from " + address + ":" + port + " (" + apiMode + ")", e);
                }

                // Read before the using block disposes the client.
                localAddress = ((IPEndPoint)client.Client.LocalEndPoint).Address;
            }

            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            // An exact address match comes first; the subnet match is only the fallback when no
            // interface lists the address itself.
            var match = interfaces.FirstOrDefault(i => i.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(localAddress)))
                        ?? interfaces.FirstOrDefault(i => i.GetIPProperties().UnicastAddresses.Any(u => IsInSubnet(localAddress, u)));
            if (match == null)
            {
                throw new DeviceUnreachableException("No interface holds the local address " + localAddress);
            }

            return match.Id;
        }

        private static bool IsInSubnet(IPAddress address, UnicastIPAddressInformation unicast)
        {
            // Only IPv4 entries that have a mask can be compared by subnet.
            return unicast.Address.AddressFamily == AddressFamily.InterNetwork
                   && unicast.IPv4Mask != null
                   && IPAddressValidator.IsInSameSubnet(address, unicast.Address, unicast.IPv4Mask);
        }
    }
}
