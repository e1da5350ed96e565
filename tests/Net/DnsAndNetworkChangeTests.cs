/*
 * Tests host name lookup and debounced network change notices. The first two tests resolve names
 * through the container's IHostNameResolver, through DnsLookup, and through a HostNameResolver
 * whose DNS wrapper fails every lookup. The third test raises changes by hand and counts the
 * callbacks over time.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Net;
using Xunit;

namespace Tests.Net
{
    public class DnsAndNetworkChangeTests
    {
        [Fact]
        public async Task NamesAreResolvedFromTheHostsFile()
        {
            var resolver = NetContainer.Build().Resolve<IHostNameResolver>();

            var entry = await resolver.GetIPHostEntryAsync("localhost");

            Assert.Contains(IPAddress.Loopback, entry.AddressList);
            Assert.Equal(IPAddress.Loopback, await new DnsLookup().GetIpAddressAsync("localhost", CancellationToken.None));
            // A token that is already cancelled must fail the lookup with
            // OperationCanceledException or a type derived from it, so ThrowsAnyAsync is used
            // rather than ThrowsAsync.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new DnsLookup().GetIpAddressAsync("localhost", new CancellationToken(true)));
        }

        [Fact]
        public async Task AFailedLookupGivesTheLiteralAddressOrNothing()
        {
            var resolver = new HostNameResolver(new FailingDns());

            // DNS fails every time here, yet an IPv4 literal still comes back as an entry holding
            // only that address with an empty host name. A name that is not an address gives null
            // rather than an exception.
            var literal = await resolver.GetIPHostEntryAsync("10.1.2.3");

            Assert.Equal(new[] { IPAddress.Parse("10.1.2.3") }, literal.AddressList);
            Assert.Equal(string.Empty, literal.HostName);
            Assert.Null(await resolver.GetIPHostEntryAsync("camera.invalid"));
        }

        [Fact]
        public void ABurstOfChangesIsNotifiedOnceAfterTheHysteresis()
        {
            var change = new ManualNetworkChange();
            var notifications = new NetworkChangeNotifications(change);
            var count = 0;
            Action notified = () => Interlocked.Increment(ref count);

            // The same delegate is registered twice with a 200 ms hysteresis and three changes
            // arrive at once. The test expects no call at 100 ms and exactly one call by 500 ms.
            notifications.Register(TimeSpan.FromMilliseconds(200), notified);
            notifications.Register(TimeSpan.FromMilliseconds(200), notified);
            change.Raise();
            change.Raise();
            change.Raise();
            Thread.Sleep(100);
            Assert.Equal(0, count);
            Thread.Sleep(400);
            Assert.Equal(1, count);

            change.Raise();
            // Unregistering straight after a raise must cancel the pending callback, so the count
            // stays 1. With nothing left registered, the handler must also be gone from the
            // INetworkChange event.
            notifications.Unregister(notified);
            Thread.Sleep(400);
            Assert.Equal(1, count);
            Assert.False(change.HasSubscribers);
        }

        private sealed class FailingDns : IDnsWrapper
        {
            public IPHostEntry GetHostEntry(string address)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
        }

        private sealed class ManualNetworkChange : INetworkChange
        {
            public event EventHandler<EventArgs> NetworkChanged;

            public bool HasSubscribers => NetworkChanged != null;

            public void Raise()
            {
                NetworkChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
