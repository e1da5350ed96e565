/*
 * Tests the device, media, event and PTZ services of Telvonex.Onvif, each resolved from the
 * container. One JobStandIn on port 18311 is shared by every test in the class, so changes one
 * test makes on it stay for later tests. Each test reads values it expects the device to hold,
 * changes state through the service, and reads it back to confirm the change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif.Devices;
using Telvonex.Onvif.Events;
using Telvonex.Onvif.Media;
using Telvonex.Onvif.Ptz;
using Xunit;

namespace Tests.Onvif
{
    /// <summary>
    /// xUnit creates this once for the whole OnvifJobTests class and passes the same instance to
    /// each test's constructor.
    /// </summary>
    public sealed class JobStandIn : OnvifStandIn
    {
        public JobStandIn()
            : base(18311)
        {
        }
    }

    /// <summary>
    /// The four jobs of Telvonex.Onvif, each through the container against the camera stand-in.
    /// </summary>
    public class OnvifJobTests : IClassFixture<JobStandIn>
    {
        private readonly JobStandIn standIn;

        public OnvifJobTests(JobStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public async Task DeviceManagement_ReadsTheDeviceAndSetsItsRelay()
        {
            var service = OnvifContainer.Build().Resolve<IOnvifDeviceService>();
            var device = standIn.Device();
            var ct = CancellationToken.None;

            var information = await service.GetDeviceInformationAsync(device, ct);
            Assert.Equal("Stand-in Camera Maker", information.Manufacturer);
            Assert.Equal("SC-100 Stand-in", information.Model);
            Assert.Equal("1.0.0", information.FirmwareVersion);
            Assert.Equal("SC100000001", information.SerialNumber);
            Assert.Equal("SC100-HW1", information.HardwareId);
            Assert.Contains("onvif://www.onvif.org/Profile/Streaming", await service.GetScopesAsync(device, ct));
            // The users text is expected to hold the user as a JSON-style "Username" field.
            Assert.Contains("\"Username\": \"admin\"", (await service.GetUsersAsync(device, ct)).UsersAsText);
            Assert.Equal("02:00:5e:10:00:01", (await service.GetNetworkInterfacesAsync(device, ct)).NetworkInterfaces.Single().Info.HwAddress);
            Assert.Equal(new[] { "127.0.0.254" }, (await service.GetNetworkDefaultGatewayAsync(device, ct)).IPv4Address);
            Assert.Contains("18311", (await service.GetNetworkProtocolsAsync(device, ct)).NetworkProtocolsAsText);
            Assert.Contains("camera started", (await service.GetSystemLogAsync(device, ct)).LogAsText);
            Assert.Contains("SC-100", (await service.GetSystemSupportInformationAsync(device, ct)).SupportInformationAsText);
            Assert.Contains("http://127.0.0.1:18311/onvif/media_service", (await service.GetCapabilitiesInformationAsync(device, ct)).CapabilitiesAsText);
            Assert.True((await service.GetServiceCapabilitiesAsync(device, ct)).SecurityCapabilities.IsDigestAuthenticationSupported);

            var relay = (await service.GetRelayOutputsAsync(device, ct)).Single();
            // Switches the single relay to monostable with an ISO 8601 delay of five seconds and a
            // closed idle state, then sets it active. The re-read below must show the settings
            // were stored.
            await service.SetRelayOutputSettingsAsync(device, new RelayOutputSettings(RelayMode.Monostable, "PT5S", RelayIdleState.Closed, relay.Id), ct);
            await service.SetRelayOutputStateAsync(device, relay.Id, RelayLogicalState.Active, ct);
            var changed = (await service.GetRelayOutputsAsync(device, ct)).Single();
            Assert.Equal(new RelayOutputId("RelayOutput_1"), changed.Id);
            Assert.Equal(RelayMode.Monostable, changed.RelayMode);
            Assert.Equal("PT5S", changed.DelayTime);
            Assert.Equal(RelayIdleState.Closed, changed.RelayIdleState);
        }

        [Fact]
        public async Task Media_BuildsAProfileSetsItsEncoderAndGivesItsStreamUrls()
        {
            var service = OnvifContainer.Build().Resolve<IOnvifMediaService>();
            var device = standIn.Device();
            var ct = CancellationToken.None;

            Assert.Equal(16, (await service.GetServiceCapabilitiesAsync(device, ct)).MaxNumberOfProfiles);
            Assert.Single(await service.GetAudioSourcesAsync(device, ct));
            Assert.Single(await service.GetAudioOutputsAsync(device, ct));
            var videoSource = (await service.GetVideoSourcesAsync(device, ct)).Single();
            var sourceConfiguration = (await service.GetVideoSourceConfigurationsAsync(device, ct)).Single();
            Assert.Equal(videoSource, sourceConfiguration.VideoSource);
            // Selects the one encoder configuration that is currently JPEG; its options are then
            // read to check the ranges the device advertises.
            var jpegEncoder = (await service.GetVideoEncoderConfigurationInfosAsync(device, ct)).Single(e => e.VideoEncoderConfiguration.VideoEncoding == VideoEncoding.Jpeg);
            var options = await service.GetVideoEncoderOptionsAsync(device, jpegEncoder.Id, ct);
            Assert.Equal(new[] { 0, 10 }, new[] { options.QualityRange.Min, options.QualityRange.Max });
            Assert.Equal(30, options.H264.FrameRateRange.Max);
            Assert.Equal(255, options.H264.GovLengthRange.Max);
            Assert.Contains(options.Jpeg.ResolutionsAvailable, r => r.Width == 1280 && r.Height == 720);

            var profileId = ProfileId.Create();
            // Configurations are added in this order: video source, video encoder, then audio. The
            // compatible audio lists are asked for only after video is in the profile.
            await service.CreateProfileAsync(device, profileId, ct);
            await service.AddVideoSourceConfigurationToProfileAsync(device, profileId, sourceConfiguration.Id, ct);
            await service.AddVideoEncoderToProfileAsync(device, profileId, jpegEncoder.Id, ct);
            var audioSource = (await service.GetCompatibleAudioSourceConfigurationsAsync(device, profileId, ct)).Single();
            var audioEncoder = (await service.GetCompatibleAudioEncoderConfigurationsAsync(device, profileId, ct)).Single();
            Assert.Equal(AudioEncoding.G711, audioEncoder.AudioEncoding);
            await service.AddAudioSourceToProfileAsync(device, profileId, audioSource.Id, ct);
            await service.AddAudioEncoderToProfileAsync(device, profileId, audioEncoder.Id, ct);
            var h264 = new VideoEncoderConfiguration("h264", VideoEncoding.H264, new VideoResolution(640, 480), 5, new VideoRateLimit(0, 1, 25), null, new H264Configuration(25, H264Profile.Main));
            // Overwrites the JPEG configuration with H.264 at 640x480; the profile read afterwards
            // must show H.264, width 640, frame rate limit 25 and GOV length 25. This test does
            // not set the encoder back to JPEG.
            await service.SetVideoEncoderConfigurationAsync(device, jpegEncoder.Id, h264, ct);

            var profile = await service.GetProfileAsync(device, profileId, ct);
            Assert.False(profile.IsFixed);
            Assert.Equal(VideoEncoding.H264, profile.VideoEncoder.VideoEncoding);
            Assert.Equal(640, profile.VideoEncoder.VideoResolution.Width);
            Assert.Equal(25, profile.VideoEncoder.VideoRateLimit.FrameRateLimit);
            Assert.Equal(25, profile.VideoEncoder.H264Configuration.GovLength);
            Assert.Equal(audioEncoder.Id, profile.AudioEncoderInfo.Id);
            Assert.Contains(await service.GetProfilesAsync(device, ct), p => p.ProfileId == profileId);
            // The transport picks the URL scheme: Http gives http and Tcp gives rtsp, with the
            // same path and the profile token as the query.
            Assert.Equal("http://127.0.0.1:18311/telvonex-media/media.amp?profile=" + profileId.Token, (await service.GetStreamUrlAsync(device, profileId, RtspTransport.Http, ct)).ToString());
            Assert.Equal("rtsp://127.0.0.1:18311/telvonex-media/media.amp?profile=" + profileId.Token, (await service.GetStreamUrlAsync(device, profileId, RtspTransport.Tcp, ct)).ToString());

            // The audio encoder is removed before the audio source; afterwards both must read back
            // as null.
            await service.RemoveAudioEncoderConfigurationAsync(device, profileId, ct);
            await service.RemoveAudioSourceConfigurationAsync(device, profileId, ct);
            profile = await service.GetProfileAsync(device, profileId, ct);
            Assert.Null(profile.AudioSource);
            Assert.Null(profile.AudioEncoderInfo);
            await service.DeleteProfileAsync(device, profileId, ct);
            Assert.DoesNotContain(await service.GetProfilesAsync(device, ct), p => p.ProfileId == profileId);
        }

        [Fact]
        public async Task Events_PullPointSubscriptionDeliversThePropertiesAgainAfterASynchronizationPoint()
        {
            var service = OnvifContainer.Build().Resolve<IOnvifEventService>();
            var ct = CancellationToken.None;
            // Subscribes to the VideoSource topic tree, with the tns1 prefix mapped to the ONVIF
            // topic namespace.
            var filter = new EventSubscriptionFilter(
                new[] { "tns1:VideoSource//." },
                new Dictionary<string, string> { { "tns1", "http://www.onvif.org/ver10/topics" } });

            var subscription = await service.CreateEventSubscriptionAsync(standIn.Device(), filter, ct);
            Assert.Equal("http://127.0.0.1:18311/onvif/event_service", subscription.EndpointReference.EndpointAddress.ToString());
            Assert.Equal("SubscriptionId", subscription.EndpointReference.ReferenceParameters.Single().Name);

            // The first pull, waiting up to one second for at most 10 messages, must return the
            // current property events in this order.
            var initial = (await service.RetrieveEventsAsync(subscription, "PT1S", 10, ct)).Select(e => e.Topic).ToList();
            Assert.Equal(new[] { "tns1:VideoSource/MotionAlarm", "tns1:Device/Trigger/Relay" }, initial);
            // A second pull must be empty, so the initial events are delivered only once.
            Assert.Empty(await service.RetrieveEventsAsync(subscription, "PT1S", 10, ct));
            await service.SetSynchronizationPointAsync(subscription, ct);
            // A synchronization point makes the events available again; with a limit of 1, only
            // the first, MotionAlarm, comes back.
            Assert.Equal("tns1:VideoSource/MotionAlarm", (await service.RetrieveEventsAsync(subscription, "PT1S", 1, ct)).Single().Topic);
        }

        [Fact]
        public async Task Ptz_MovesTheNodeOfAProfileThatHoldsThePtzConfiguration()
        {
            var resolver = OnvifContainer.Build();
            var ptz = resolver.Resolve<IOnvifPtzService>();
            var media = resolver.Resolve<IOnvifMediaService>();
            var device = standIn.Device();
            var ct = CancellationToken.None;

            var node = (await ptz.GetNodesAsync(device, ct)).Single();
            Assert.Equal("Dome", (await ptz.GetNodeAsync(node.Id, device, ct)).Name);
            var configuration = (await ptz.GetConfigurationsAsync(device, ct)).Single();
            Assert.Equal(node.Id, configuration.NodeId);

            var profileId = ProfileId.Create();
            await media.CreateProfileAsync(device, profileId, ct);
            // A new profile has no PTZ configuration yet, so asking for presets must fail with
            // OnvifResponseException.
            await Assert.ThrowsAsync<Telvonex.Onvif.OnvifResponseException>(() => ptz.GetPresetsAsync(profileId, device, ct));
            await media.AddPtzConfigurationAsync(device, profileId, configuration.Id, ct);
            var presets = await ptz.GetPresetsAsync(profileId, device, ct);
            Assert.Equal(new[] { "Home", "Door" }, presets.Select(p => p.Name));
            var speed = new Speed(0.5f, 0.5f, 0.1f);
            // Moves to the second preset, "Door". The moves below, with no speed for the absolute
            // move and a one-second timeout for the continuous move, are checked only for
            // completing without an exception.
            await ptz.GoToPresetAsync(profileId, presets[1].Id, speed, device, ct);
            await ptz.AbsoluteMoveAsync(profileId, new Vector(0.2f, -0.1f, 0), null, device, ct);
            await ptz.RelativeMoveAsync(profileId, new Vector(0.1f, 0, 0), speed, device, ct);
            await ptz.ContinuousMoveAsync(profileId, speed, "PT1S", device, ct);
            await ptz.StopAsync(profileId, true, true, device, ct);
            // Deletes the profile so it does not stay on the shared JobStandIn.
            await media.DeleteProfileAsync(device, profileId, ct);
        }
    }
}
