/*
 * Tests multicast discovery end to end. Each test first starts itself again in a private network
 * namespace via NetworkNamespace, then runs its real body there. In the namespace, the provider
 * gets only the loopback interface and must return a single receiver. That receiver must report an
 * SSDP server created in-process, or a Bonjour responder from the StandIn process. Device events
 * arrive on other threads and go through blocking collections with a bounded wait.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Telvonex.Net;
using Telvonex.Net.Discovery;
using Telvonex.Net.Discovery.Private.Protocol;
using Telvonex.Net.Ssdp;
using Xunit;

namespace Tests.Net
{
    /// <summary>
    /// Multicast discovery, each test run again inside a network namespace of its own.
    /// </summary>
    public class LocalDiscoveryTests
    {
        /// <summary>
        /// Upper bound for each wait on a discovery event and for Stop, so a missing event fails
        /// the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task SsdpServerIsFoundByTheReceiverOfTheProviderUntilItStops()
        {
            // Outside the namespace the test only starts its child run and returns. RunInside
            // asserts on that run's outcome, which becomes this test's result.
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType(), nameof(SsdpServerIsFoundByTheReceiverOfTheProviderUntilItStops));
                return;
            }

            var container = NetContainer.Build(new Defaults { DefaultUseSsdpDiscovery = true });
            string interfaceId;
            var address = NetworkNamespace.Loopback(out interfaceId);
            // With exactly one interface and SSDP turned on in the defaults, the provider must
            // create exactly one receiver.
            var receiver = Assert.Single(container.Resolve<IDiscoveryProtocolProvider>().Provide(new[] { new NetworkInterfaceWithAddresses(interfaceId, new[] { address }) }));
            var discovered = new BlockingCollection<DiscoveryDevice>();
            var left = new BlockingCollection<DiscoveryDevice>();
            receiver.DeviceDiscovered += (sender, e) => discovered.Add(e.Device);
            receiver.DeviceLeftNetwork += (sender, e) => left.Add(e.Device);
            var server = container.Resolve<ISsdpServerFactory>().CreateServer(18471, new[] { address }, "urn:telvonex-com:service:BasicService:1", Description());

            Assert.True(receiver.Start());
            // The announcement request is started before the server runs and is awaited only at
            // the end, after the receiver has stopped.
            var request = receiver.RequestAnnouncementAsync();
            server.StartServer();
            DiscoveryDevice device;
            Assert.True(discovered.TryTake(out device, Wait));
            // Stopping the server must make the receiver raise DeviceLeftNetwork for the same
            // device within the wait.
            server.StopServer();
            DiscoveryDevice gone;
            Assert.True(left.TryTake(out gone, Wait));
            receiver.Stop();
            server.Dispose();
            await request;

            // The description gives the serial number in lowercase. The device reports it in
            // uppercase, and its DiscoveryId is built from that uppercase form.
            Assert.Equal("00AABBCC0001", device.SerialNumber);
            Assert.Equal(new DiscoveryId("00AABBCC0001"), device.DiscoveryId);
            Assert.Equal("127.0.0.1:18471", device.Address.ToString());
            Assert.Equal(interfaceId, device.InterfaceId);
            Assert.Equal("Stand-in 1", device.ModelName);
            Assert.Equal("00AABBCC0001", gone.SerialNumber);
        }

        [Fact]
        public async Task BonjourReceiverOfTheProviderFindsTheCameraStandInAndStopsAfterTheRouteIsGone()
        {
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType(), nameof(BonjourReceiverOfTheProviderFindsTheCameraStandInAndStopsAfterTheRouteIsGone));
                return;
            }

            using (new StandIn("127.0.0.1", 18472, "admin", "secret", "--mdns"))
            {
                // Only Bonjour is turned on, on port 5353. The StandIn process is started with
                // --mdns so it answers on that protocol.
                var container = NetContainer.Build(new Defaults { DefaultUseBonjourDiscovery = true, DefaultBonjourPort = 5353 });
                string interfaceId;
                var address = NetworkNamespace.Loopback(out interfaceId);
                var receiver = Assert.Single(container.Resolve<IDiscoveryProtocolProvider>().Provide(new[] { new NetworkInterfaceWithAddresses(interfaceId, new[] { address }) }));
                var discovered = new BlockingCollection<DiscoveryDevice>();
                receiver.DeviceDiscovered += (sender, e) => discovered.Add(e.Device);

                Assert.True(receiver.Start());
                await receiver.RequestAnnouncementAsync();
                DiscoveryDevice device;
                Assert.True(discovered.TryTake(out device, Wait));
                // Deletes the multicast route that RunInside's script added to lo, so multicast on
                // this interface no longer has a route.
                Process.Start("ip", "route del 224.0.0.0/4 dev lo").WaitForExit();
                // Stop runs on a separate task and must return within the wait even without the
                // route; a hang would fail the test instead of blocking it.
                Assert.True(Task.Run(() => receiver.Stop()).Wait(Wait));

                Assert.Equal("0A1B2C3D4E5F", device.SerialNumber);
                Assert.Equal("127.0.0.1:18472", device.Address.ToString());
                Assert.Equal(ApiMode.Vapix, device.ApiMode);
            }
        }

        /// <summary>
        /// Builds the UPnP device description that the SSDP server publishes. Every element is in
        /// the device-1-0 namespace, and the service type matches the one passed to CreateServer.
        /// </summary>
        private static XDocument Description()
        {
            XNamespace upnp = "urn:schemas-upnp-org:device-1-0";
            return new XDocument(
                new XDeclaration("1.0", "utf-8", null),
                new XElement(
                    upnp + "root",
                    new XElement(
                        upnp + "device",
                        new XElement(upnp + "deviceType", "urn:schemas-upnp-org:device:Basic:1"),
                        new XElement(upnp + "friendlyName", "Stand-in"),
                        new XElement(upnp + "modelName", "Stand-in 1"),
                        new XElement(upnp + "serialNumber", "00aabbcc0001"),
                        new XElement(upnp + "UDN", "uuid:3f1a0c7e-0000-4000-8000-00aabbcc0001"),
                        new XElement(upnp + "presentationURL", "http://127.0.0.1:18471/"),
                        new XElement(upnp + "serviceList", new XElement(upnp + "service", new XElement(upnp + "serviceType", "urn:telvonex-com:service:BasicService:1"))))));
        }
    }
}
