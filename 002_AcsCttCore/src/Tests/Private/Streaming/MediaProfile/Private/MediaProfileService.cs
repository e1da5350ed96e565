/*
 * Creates and deletes media profiles on a device for the streaming tests. CreateMediaProfileAsync
 * first builds a video encoder profile from the first encoder whose capabilities list the
 * requested encoding. It then reads the device's first video source and finds the first video
 * source configuration for that source. The device profile service is asked to provide a profile
 * for that configuration, and the returned profile id is paired with the chosen encoder profile.
 * IsEncodingSupported applies the same encoder filter, so for the same capabilities a true result
 * means CreateProfile finds an encoder. Deletion logs and swallows server and ONVIF errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Logging;
using Telvonex.Core.Logging;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;
using CA.Core.Text;
using Server.Common;
using Server.Streaming.MediaStreamingClient;
using VideoEncoding = Server.Streaming.MediaStreamingClient.VideoEncoding;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile.Private
{
    /// <remarks>
    /// This is an implementation according to how it has been done in the Tested SW
    /// database service, and adapted for getting information from a device.
    /// 
    /// The implementation of this class is a prototype solution. Note the use of
    /// OnvifDevice in the MediaStreaming interface and implementations.
    /// </remarks>
    internal class MediaProfileService : IMediaProfileService
    {
        /// <summary>
        /// Device-side profile operations: providing a profile for a configuration and deleting one
        /// by id.
        /// </summary>
        private readonly IOnvifDeviceMediaProfileService mediaProfileService;

        /// <summary>
        /// Reads video sources and video source configurations from the device.
        /// </summary>
        private readonly IOnvifMediaService mediaService;

        /// <summary>
        /// Turns an encoding and one encoder's capabilities into the VideoProfile that gets saved.
        /// </summary>
        private readonly IVideoProfileFactory videoProfileFactory;

        public MediaProfileService(
            IOnvifDeviceMediaProfileService mediaProfileService,
            IOnvifMediaService mediaService,
            IVideoProfileFactory videoProfileFactory)
        {
            this.mediaProfileService = mediaProfileService;
            this.mediaService = mediaService;
            this.videoProfileFactory = videoProfileFactory;
        }

        public bool IsEncodingSupported(VideoEncoding encoding, MediaCapabilities capabilities)
        {
            // True when at least one encoder's VideoEncodingCapabilities contain the encoding as a
            // key.
            return GetEncodersSupportingEncoding(encoding, capabilities.Video.VideoEncoderCapabilities).Any();
        }

        public async Task<MediaProfileInfo> CreateMediaProfileAsync(
            OnvifDevice device,
            VideoEncoding videoEncoding,
            bool includeAudio,
            MediaCapabilities capabilities,
            CancellationToken ct)
        {
            return await Log.Context(async () =>
            {
                Log.Info("Creating media profile.");

                // The profile is built before any device call, so an unsupported encoding throws
                // VideoProfileException without contacting the device.
                VideoEncoderProfileInfo profile = CreateProfile(videoEncoding, capabilities.Video.VideoEncoderCapabilities);
                // Failures from here on, including an empty source list, propagate to the caller;
                // only deletion swallows errors.
                VideoSourceId videoSource = await GetVideoSourceAsync(device, ct);

                Log.Info("Saving profile: {0}", profile.Encoding);
                Log.Debug(LogBuilderUtility.BuildLog(profile));

                CreateMediaProfileResult result = await this.SetMediaProfileOnDeviceAsync(
                    device,
                    videoSource,
                    profile,
                    includeAudio,
                    capabilities,
                    ct);

                Log.Info("Created media profile.");

                // The returned info carries the profile id the device provided together with the
                // encoder profile built above.
                return new MediaProfileInfo(device, result.MediaProfileInfo.ProfileId, profile, includeAudio);
            });
        }

        public async Task DeleteMediaProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            await Log.Context(async () =>
            {
                try
                {
                    Log.Info("Removing {0}, {1}", profileId, device);
                    // Errors other than ServerException and OnvifException still propagate.
                    await this.mediaProfileService.DeleteProfileAsync(device, profileId, ct);
                }
                catch (ServerException exception)
                {
                    Log.Warn("Failed to remove {0}, {1}", profileId, exception.Message);
                    // Ignore, it's not our responsibility to delete the profile,
                    // and it's not fatal for the test
                }
                catch (OnvifException exception)
                {
                    Log.Warn("Failed to remove {0}, {1}", profileId, exception.Message);
                    // Ignore, it's not our responsibility to delete the profile,
                    // and it's not fatal for the test
                }
            });
        }

        private async Task<VideoSourceId> GetVideoSourceAsync(OnvifDevice device, CancellationToken ct)
        {
            IReadOnlyList<VideoSourceId> videoSource = await this.mediaService.GetVideoSourcesAsync(device, ct);

            // First throws InvalidOperationException when the device reports no video sources;
            // with several sources, only the first in the returned order is used.
            return videoSource.First();
        }

        private VideoEncoderProfileInfo CreateProfile(VideoEncoding encoding, IEnumerable<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>> encoders)
        {
            IList<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>> encodersSupportingEncoding =
                GetEncodersSupportingEncoding(encoding, encoders);

            // Example: asking for an encoding that no encoder lists gives an empty list and a
            // VideoProfileException naming that encoding.
            if (!encodersSupportingEncoding.Any())
            {
                throw new VideoProfileException(Txt.I($"{encoding} is not supported."));
            }

            // With several matching encoders, the first in the capabilities' enumeration order
            // wins.
            KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities> encoder = encodersSupportingEncoding.First();

            return CreateVideoEncoderProfile(encoding, encoder.Key, encoder.Value);
        }

        private VideoEncoderProfileInfo CreateVideoEncoderProfile(
            VideoEncoding encoding,
            VideoEncoderInstanceId encoderInstanceId,
            VideoEncoderCapabilities capabilities)
        {
            VideoProfile videoProfile = this.videoProfileFactory.Create(encoding, encoderInstanceId, capabilities);

            return new VideoEncoderProfileInfo(encoding, videoProfile, capabilities);
        }

        private static IList<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>> GetEncodersSupportingEncoding(VideoEncoding desiredEncoding,
            IEnumerable<KeyValuePair<VideoEncoderInstanceId, VideoEncoderCapabilities>> videoEncoderCapabiliesList)
        {
            // Matching is by key lookup in each encoder's VideoEncodingCapabilities. ToList
            // materializes the result, so callers can test Any and take First without enumerating
            // the source twice.
            return (from encoder in videoEncoderCapabiliesList
                    where encoder.Value.VideoEncodingCapabilities.ContainsKey(desiredEncoding)
                    select encoder).ToList();
        }

        private async Task<CreateMediaProfileResult> SetMediaProfileOnDeviceAsync(
            OnvifDevice device,
            VideoSourceId videoSource,
            VideoEncoderProfileInfo profile,
            bool includeAudio,
            MediaCapabilities capabilities,
            CancellationToken ct)
        {
            // The type is fully qualified with global:: because inside this namespace the simple
            // name MediaProfile resolves to the enclosing namespace. includeAudio is passed to
            // both boolean parameters.
            global::Server.Streaming.MediaStreamingClient.MediaProfile mediaProfile =
                new global::Server.Streaming.MediaStreamingClient.MediaProfile(profile.VideoProfile, includeAudio, includeAudio);

            IReadOnlyList<VideoSourceConfiguration> videoSourceConfigurations =
                await this.mediaService.GetVideoSourceConfigurationsAsync(device, ct);

            VideoSourceConfiguration videoSourceConfiguration = GetVideoSourceConfiguration(
                videoSource,
                videoSourceConfigurations);

            // An empty ProfileId array fills the list parameter before the token.
            ProfileId profileId = await this.mediaProfileService.ProvideProfileAsync(
                device,
                mediaProfile,
                capabilities,
                videoSourceConfiguration.Id,
                new ProfileId[0],
                ct);

            return new CreateMediaProfileResult(
                new MediaProfileInfo(device, profileId, profile, includeAudio),
                null);
        }

        private static VideoSourceConfiguration GetVideoSourceConfiguration(VideoSourceId videoSource, IEnumerable<VideoSourceConfiguration> sourceConfigurations)
        {
            // Configurations are matched by equality of their VideoSource with the chosen source
            // id; with several matches, the first is used.
            VideoSourceConfiguration[] foundConfigurations = sourceConfigurations.Where(
                configuration => configuration.VideoSource == videoSource).ToArray();

            if (!foundConfigurations.Any())
            {
                throw new VideoProfileException("No video SourceConfigurations ");
            }

            return foundConfigurations.First();
        }
    }
}
