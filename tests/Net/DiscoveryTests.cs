/*
 * Runs the HTTP range discovery protocol, resolved from NetContainer, against StandIn servers on
 * loopback addresses. It also drives DiscoveredDeviceCache with a clock the test sets. Found
 * collects reports in a ConcurrentBag, which does not keep an order, so the tests sort or take the
 * single item before asserting. Device builds a Vapix DiscoveryDevice on port 80 of interface "lo"
 * whose serial is the id's text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Telvonex.Core.Threading;
using Telvonex.Net;
using Telvonex.Net.Discovery;
using Telvonex.Net.Discovery.Private.DiscoveredDeviceCache;
using Telvonex.Net.Discovery.Private.Protocol;
using Telvonex.Net.Discovery.Private.Protocol.Http;
using Telvonex.Net.Ssdp;
using Telvonex.Vapix.Parameters;
using Xunit;

namespace Tests.Net
{
    public class DiscoveryTests
    {
        [Fact]
        public async Task RangeScanReportsSerialNumbersAndRefusals()
        {
            // Two servers on one port at different loopback addresses; the second expects another
            // password, so the given credential is refused there.
            using (new StandIn("127.0.0.1", 18461, "admin", "secret"))
            using (new StandIn("127.0.0.2", 18461, "admin", "other"))
            {
                var scan = NetContainer.Build().Resolve<IHttpRangeDiscoveryProtocol>();
                var found = new Found();
                var search = new HttpRangeSearchParameters(
                    IPRange.ParseMultiple("127.0.0.1-3"), 18461, new NetworkCredential("admin", "secret"), new[] { Properties.System.SerialNumber, Network.BootProto });

                await scan.SearchAsync(search, found, CancellationToken.None);

                var responses = found.Responses.OrderBy(r => r.EndPoint.Address.ToString()).ToList();
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, responses.Select(r => r.EndPoint.Address.ToString()));
                Assert.Equal(HttpResponseCode.Ok, responses[0].ResponseCode);
                Assert.Equal("0A1B2C3D4E5F", responses[0].SerialNumber);
                // The test expects the DiscoveryId built from the serial to equal one built from
                // its lower-case spelling.
                Assert.Equal(new DiscoveryId("0a1b2c3d4e5f"), responses[0].DiscoveryId);
                Assert.Equal("none", responses[0].Parameters[Network.BootProto]);
                Assert.Equal("lo", responses[0].NetworkInterfaceId);
                Assert.Equal(HttpResponseCode.Unauthorized, responses[1].ResponseCode);
                // A refused device reports an empty serial number and null parameters.
                Assert.Equal(string.Empty, responses[1].SerialNumber);
                Assert.Null(responses[1].Parameters);
            }
        }

        [Fact]
        public async Task RangeScanWithoutTheBootProtocolReportsTooLittleAccess()
        {
            using (new StandIn("127.0.0.1", 18462, "admin", "secret"))
            {
                var scan = NetContainer.Build().Resolve<IHttpRangeDiscoveryProtocol>();
                var found = new Found();

                // Two searches on the same server, one asking only the serial number and one
                // asking only the boot protocol. The test expects a single response in all,
                // carrying Unauthorized together with the serial number.
                await scan.SearchAsync(
                    new HttpRangeSearchParameters(new[] { IPRange.Parse("127.0.0.1") }, 18462, new NetworkCredential("admin", "secret"), new[] { Properties.System.SerialNumber }),
                    found,
                    CancellationToken.None);
                await scan.SearchAsync(
                    new HttpRangeSearchParameters(new[] { IPRange.Parse("127.0.0.1") }, 18462, new NetworkCredential("admin", "secret"), new[] { Network.BootProto }),
                    found,
                    CancellationToken.None);

                var response = Assert.Single(found.Responses);
                Assert.Equal(HttpResponseCode.Unauthorized, response.ResponseCode);
                Assert.Equal("0A1B2C3D4E5F", response.SerialNumber);
            }
        }

        [Fact]
        public void CacheKeepsTheNewestAnnouncementPerAddressAndAgesThemOut()
        {
            // The cache reads time only through this ITimeSource, so changing Now ages its entries
            // without waiting.
            var clock = new Clock { Now = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc) };
            // The test expects at most 2 announcements kept per device; adding a third address
            // below drops the oldest.
            var cache = new DiscoveredDeviceCache(clock, 2);
            var id = new DiscoveryId("0A1B2C3D4E5F");
            cache.AddOrUpdate(id, Device(id, "127.0.0.1", "M1"));
            clock.Now += TimeSpan.FromMinutes(10);
            // The lower-case id finds the same device, and an update from the same address
            // replaces that announcement. The test expects model M1 to remain after an update with
            // an empty model name.
            cache.AddOrUpdate(new DiscoveryId("0a1b2c3d4e5f"), Device(id, "127.0.0.1", string.Empty));
            cache.AddOrUpdate(id, Device(id, "127.0.0.2", "M1"));
            // A different id makes a second device, so two devices are listed.
            cache.AddOrUpdate(new DiscoveryId("OTHER"), Device(id, "127.0.0.3", "M2"));

            var device = cache.GetDevices(clock.Now - TimeSpan.FromMinutes(30)).Single(d => d.DiscoveryId.Equals(id));
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, device.CachedAnnouncements.Select(a => a.Device.Address.Address.ToString()));
            Assert.Equal("M1", device.CachedAnnouncements[0].Device.ModelName);
            Assert.Equal(2, cache.GetDevices(clock.Now - TimeSpan.FromMinutes(30)).Count);

            cache.AddOrUpdate(id, Device(id, "127.0.0.4", "M1"));
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.4" }, cache.GetDevices(DateTime.MinValue).Single(d => d.DiscoveryId.Equals(id)).CachedAnnouncements.Select(a => a.Device.Address.Address.ToString()));

            // 61 minutes after the last update the cache is empty even with a cutoff of
            // DateTime.MinValue, so entries expire by the cache's own clock.
            clock.Now += TimeSpan.FromMinutes(61);
            Assert.Empty(cache.GetDevices(DateTime.MinValue));

            cache.AddOrUpdate(id, Device(id, "127.0.0.1", "M1"));
            // Removing the matching announcement leaves the device with none, and the device no
            // longer appears.
            cache.Remove(id, Device(id, "127.0.0.1", "M1"));
            Assert.Empty(cache.GetDevices(DateTime.MinValue));
        }

        private static DiscoveryDevice Device(DiscoveryId id, string address, string modelName)
        {
            return new DiscoveryDevice(ApiMode.Vapix, id, id.Id, new IPEndPoint(IPAddress.Parse(address), 80), "lo", modelName);
        }

        private sealed class Clock : ITimeSource
        {
            public DateTime Now { get; set; }

            /// <summary>
            /// Returns the time the test set, not the real time.
            /// </summary>
            public DateTime GetUtcTime() => Now;
        }

        private sealed class Found : IPartialResult<HttpDeviceResponse>
        {
            public ConcurrentBag<HttpDeviceResponse> Responses { get; } = new ConcurrentBag<HttpDeviceResponse>();

            public void Report(HttpDeviceResponse value) => Responses.Add(value);
        }
    }
}
