/*
 * Sets up a media profile on an ONVIF device for a requested stream, and deletes profiles.
 * ProvideProfileAsync reuses the first of the given profiles or creates a new one. It then
 * attaches the video source configuration and the chosen encoder configuration, and rewrites that
 * encoder's settings from the VideoProfile and the encoder options found in the capabilities.
 * Where the MediaProfile asks, it adds the device's first audio source and first audio encoder
 * configuration. The device calls run one at a time in this order, and the profile id is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;
using OnvifVideoEncoding = Telvonex.Onvif.Media.VideoEncoding;

namespace Server.Streaming.MediaStreamingClient.Private
{
    internal class OnvifDeviceMediaProfileService : IOnvifDeviceMediaProfileService
    {
        private readonly IOnvifMediaService mediaService;

        public OnvifDeviceMediaProfileService(IOnvifMediaService mediaService)
        {
            this.mediaService = mediaService;
        }

        /// <summary>
        /// The profile gets the video source configuration, then the encoder, which is set to the
        /// video profile, then the device's first audio source and audio encoder where asked for.
        /// </summary>
        public async Task<ProfileId> ProvideProfileAsync(
            OnvifDevice device,
            MediaProfile mediaProfile,
            MediaCapabilities capabilities,
            VideoSourceConfigurationId videoSourceConfigurationId,
            IReadOnlyCollection<ProfileId> reusableProfiles,
            CancellationToken ct)
        {
            // Only the first reusable profile is used; an empty collection gives null, which leads
            // to a new profile.
            var profileId = reusableProfiles.FirstOrDefault();
            if (profileId == null)
            {
                // ProfileId.Create gives a random token, which also names the profile.
                profileId = ProfileId.Create();
                Log.Info("Creating {0} on {1}", profileId, device);
                await mediaService.CreateProfileAsync(device, profileId, ct);
            }

            var videoProfile = mediaProfile.VideoProfile;
            var encoderId = videoProfile.EncoderId;
            // First throws InvalidOperationException when the capabilities do not list the
            // profile's encoder. VideoEncoderInstanceId does not override equality, so the match
            // is by reference and the encoder id must be the instance read from these
            // capabilities.
            var options = capabilities.Video.VideoEncoderCapabilities.First(encoder => encoder.Key == encoderId).Value.Options;

            await mediaService.AddVideoSourceConfigurationToProfileAsync(device, profileId, videoSourceConfigurationId, ct);
            await mediaService.AddVideoEncoderToProfileAsync(device, profileId, encoderId.ConfigurationId, ct);
            // The configuration keeps the name the device gave it, carried in the encoder id.
            await mediaService.SetVideoEncoderConfigurationAsync(device, encoderId.ConfigurationId, CreateEncoderConfiguration(encoderId.ConfigurationName, videoProfile, options), ct);

            if (mediaProfile.IncludeAudioSource)
            {
                // When the device lists no audio source configuration this throws, and the profile
                // keeps the video parts already added to it.
                var audioSource = (await mediaService.GetAudioSourceConfigurationsAsync(device, ct)).FirstOrDefault();
                if (audioSource == null)
                {
                    throw new AudioNotSupportedException();
                }

                await mediaService.AddAudioSourceToProfileAsync(device, profileId, audioSource.Id, ct);
            }

            if (mediaProfile.IncludeAudioEncoder)
            {
                var audioEncoder = (await mediaService.GetAudioEncoderConfigurationInfosAsync(device, ct)).FirstOrDefault();
                if (audioEncoder == null)
                {
                    throw new AudioNotSupportedException();
                }

                await mediaService.AddAudioEncoderToProfileAsync(device, profileId, audioEncoder.Id, ct);
            }

            return profileId;
        }

        public Task DeleteProfileAsync(OnvifDevice device, ProfileId profileId, CancellationToken ct)
        {
            return mediaService.DeleteProfileAsync(device, profileId, ct);
        }

        private static VideoEncoderConfiguration CreateEncoderConfiguration(string name, VideoProfile videoProfile, VideoEncoderOptions options)
        {
            var resolution = new VideoResolution(videoProfile.Resolution.Width, videoProfile.Resolution.Height);
            // The frame rate is passed as requested, with no check against the encoder's frame
            // rate range.
            var rateLimit = new VideoRateLimit(frameRateLimit: videoProfile.FrameRateRequest);

            switch (videoProfile.Encoding)
            {
                case VideoEncoding.H264:
                    // The first codec profile the encoder lists is taken; an empty list makes
                    // First throw.
                    var h264 = new H264Configuration(GetGovLength(options.H264.GovLengthRange, videoProfile), options.H264.H264ProfilesSupported.First());
                    return new VideoEncoderConfiguration(name, OnvifVideoEncoding.H264, resolution, videoProfile.Quality, rateLimit, null, h264);

                case VideoEncoding.Mpeg4:
                    var mpeg4 = new Mpeg4Configuration(GetGovLength(options.Mpeg4.GovLengthRange, videoProfile), options.Mpeg4.Mpeg4ProfilesSupported.First());
                    return new VideoEncoderConfiguration(name, OnvifVideoEncoding.Mpeg4, resolution, videoProfile.Quality, rateLimit, mpeg4, null);

                // Any other encoding, that is Mjpeg, becomes ONVIF JPEG with neither codec part
                // set.
                default:
                    return new VideoEncoderConfiguration(name, OnvifVideoEncoding.Jpeg, resolution, videoProfile.Quality, rateLimit, null, null);
            }
        }

        /// <summary>
        /// One key frame a second, within the lengths the encoder allows.
        /// </summary>
        private static int GetGovLength(IntRange govLengthRange, VideoProfile videoProfile)
        {
            // Clamps the requested frame rate into the range: with range 1..30, a request of 25
            // gives 25, 60 gives 30 and 0 gives 1.
            return Math.Max(govLengthRange.Min, Math.Min(govLengthRange.Max, videoProfile.FrameRateRequest));
        }
    }
}
