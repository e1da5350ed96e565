using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;
using Telvonex.Onvif.Media;
using Xunit;

namespace Tests.Onvif
{
    /// <summary>
    /// xunit builds one instance for the whole OnvifServiceTests class and disposes it after the
    /// last test, so every test here reaches the same device on port 18312.
    /// </summary>
    public sealed class ServiceStandIn : OnvifStandIn
    {
        public ServiceStandIn()
            : base(18312)
        {
        }
    }

    /// <summary>
    /// How OnvifService logs in and how each kind of failure of a call reaches the caller.
    /// </summary>
    public class OnvifServiceTests : IClassFixture<ServiceStandIn>
    {
        private readonly ServiceStandIn standIn;

        public OnvifServiceTests(ServiceStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public async Task DigestLogin_RightPasswordIsServed_WrongPasswordIsUnauthorized()
        {
            var service = OnvifContainer.Build().Resolve<IOnvifDeviceService>();

            Assert.NotEmpty(await service.GetScopesAsync(standIn.Device(), CancellationToken.None));
            await Assert.ThrowsAsync<UnauthorizedException>(() => service.GetScopesAsync(standIn.Device("admin", "wrong"), CancellationToken.None));
            await Assert.ThrowsAsync<UnauthorizedException>(() => service.GetScopesAsync(standIn.Device("invalidusername", "invalidpassword"), CancellationToken.None));
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        public async Task CallWithoutUserName_GoesOutWithoutCredentials_AndTheRefusalIsUnauthorized(string user)
        {
            var service = OnvifContainer.Build().Resolve<IOnvifDeviceService>();
            using (var refusingDevice = new RefusingDevice())
            {
                // For null the device gets no credential at all, and for the empty string it gets
                // a credential with an empty user name. Either way the request must go out with no
                // Authorization header.
                var device = new OnvifDevice("127.0.0.1", refusingDevice.Port, user == null ? null : new NetworkCredential(user, string.Empty));

                // RefusingDevice answers every request with a 401 digest challenge, so the call
                // fails whatever it sends. NotEmpty proves that at least one request arrived,
                // which stops Assert.All from passing on an empty list.
                await Assert.ThrowsAsync<UnauthorizedException>(() => service.GetDeviceInformationAsync(device, CancellationToken.None));
                Assert.NotEmpty(refusingDevice.Authorizations);
                Assert.All(refusingDevice.Authorizations, Assert.Null);
            }

            // The stand-in refuses an anonymous call too.
            await Assert.ThrowsAsync<UnauthorizedException>(() => service.GetDeviceInformationAsync(standIn.Device(user, string.Empty), CancellationToken.None));
        }

        [Fact]
        public async Task RefusedConnection_IsConnectionException()
        {
            // Port 0 makes the system pick a free port, and stopping the listener right away
            // leaves that port closed, so the connection attempt below is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var service = OnvifContainer.Build().Resolve<IOnvifDeviceService>();

            await Assert.ThrowsAsync<ConnectionException>(() => service.GetDeviceInformationAsync(new OnvifDevice("127.0.0.1", port, new NetworkCredential("admin", "secret")), CancellationToken.None));
        }

        [Fact]
        public async Task SenderFault_IsOnvifResponseExceptionWithItsCodes_AndNoProfileIsMapped()
        {
            var resolver = OnvifContainer.Build();
            var device = standIn.Device();

            var fault = await Assert.ThrowsAsync<OnvifResponseException>(
                () => resolver.Resolve<IOnvifDeviceService>().SetRelayOutputStateAsync(device, new RelayOutputId("NoSuchRelay"), RelayLogicalState.Active, CancellationToken.None));
            Assert.Equal("Sender", fault.Code.Name);
            Assert.Equal("InvalidArgVal", fault.Code.SubCode.Name);
            Assert.Equal("http://www.onvif.org/ver10/error", fault.Code.SubCode.Namespace);
            Assert.Equal("RelayToken", fault.Code.SubCode.SubCode.Name);
            Assert.Equal("No such relay output.", fault.Reason);

            // Both media calls name a profile token that the device lacks, and each is expected to
            // raise NoProfileException.
            var media = resolver.Resolve<IOnvifMediaService>();
            await Assert.ThrowsAsync<NoProfileException>(() => media.GetProfileAsync(device, new ProfileId("NoSuchProfile"), CancellationToken.None));
            await Assert.ThrowsAsync<NoProfileException>(() => media.GetStreamUrlAsync(device, new ProfileId("NoSuchProfile"), RtspTransport.Http, CancellationToken.None));
        }

        [Fact]
        public async Task ReceiverFault_TooManyProfilesIsMaxNumberOfProfilesReached()
        {
            var media = OnvifContainer.Build().Resolve<IOnvifMediaService>();
            var device = standIn.Device();
            var created = new System.Collections.Generic.List<ProfileId>();
            try
            {
                // Fills the device up to its reported limit. With a maximum of 32 and 2 existing
                // profiles the loop creates 30, and if the device already holds the maximum it
                // creates none.
                var maximum = (await media.GetServiceCapabilitiesAsync(device, CancellationToken.None)).MaxNumberOfProfiles.Value;
                var existing = (await media.GetProfilesAsync(device, CancellationToken.None)).Count;
                for (var i = existing; i < maximum; i++)
                {
                    created.Add(ProfileId.Create());
                    await media.CreateProfileAsync(device, created[created.Count - 1], CancellationToken.None);
                }

                await Assert.ThrowsAsync<MaxNumberOfProfilesReachedException>(() => media.CreateProfileAsync(device, ProfileId.Create(), CancellationToken.None));
            }
            finally
            {
                // Deletes only the profiles that were created here, which brings the shared device
                // back to its earlier count for later tests.
                foreach (var profileId in created)
                {
                    await media.DeleteProfileAsync(device, profileId, CancellationToken.None);
                }
            }
        }
    }
}
