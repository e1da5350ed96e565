/*
 * Maps between the generated Onvif API types and the library's Media types, in both directions,
 * for profiles, video and audio encoder settings, encoder options, ranges and capabilities. Many
 * methods return null for a null input, so optional parts of a device response pass through
 * without checks at each caller. Enum mappings are explicit switches, and a value outside the
 * listed cases throws rather than being passed on. Composite conversions such as ToProfile,
 * ToVideoEncoderConfiguration and ToVideoEncoderOptions call the smaller ones, so changing a leaf
 * mapping changes every composite that uses it.
 */
using Telvonex.Onvif.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.Onvif.Media.Private
{
    internal class Converter
    {
        /// <summary>
        /// Builds a profile from its token, name, fixed flag and four nested configurations; each
        /// nested configuration that is null on the device side comes through as null.
        /// </summary>
        public static OnvifProfile ToProfile(Api.Profile profile)
        {
            // The flag defaults to true and takes the device value only when fixedSpecified is
            // set, so a profile whose response omits it counts as fixed.
            var fixedProfile = true;
            if (profile.fixedSpecified)
            {
                fixedProfile = profile.@fixed;
            }

            return new OnvifProfile(
                new ProfileId(profile.token),
                profile.Name,
                fixedProfile,
                ToVideoSourceConfiguration(profile.VideoSourceConfiguration),
                ToVideoEncoderConfiguration(profile.VideoEncoderConfiguration),
                ToAudioSourceConfiguration(profile.AudioSourceConfiguration),
                ToAudioEncoderConfigurationInfo(profile.AudioEncoderConfiguration));
        }

        /// <summary>
        /// Only H264, Jpeg and Mpeg4 map; for any other value Asserter.FailException builds an
        /// exception that is thrown here.
        /// </summary>
        public static Api.VideoEncoding ToApiVideoEncoding(Media.VideoEncoding source)
        {
            switch (source)
            {
                case Media.VideoEncoding.H264:
                    return Api.VideoEncoding.H264;
                case Media.VideoEncoding.Jpeg:
                    return Api.VideoEncoding.JPEG;
                case Media.VideoEncoding.Mpeg4:
                    return Api.VideoEncoding.MPEG4;
            }
            throw Core.Contracts.Asserter.FailException("Unsupported video encoding: {0}", source);
        }

        /// <summary>
        /// Inverse of ToApiVideoEncoding; an API value other than H264, JPEG or MPEG4 throws.
        /// </summary>
        public static Media.VideoEncoding ToVideoEncoding(Api.VideoEncoding source)
        {
            switch (source)
            {
                case Api.VideoEncoding.H264:
                    return VideoEncoding.H264;
                case Api.VideoEncoding.JPEG:
                    return VideoEncoding.Jpeg;
                case Api.VideoEncoding.MPEG4:
                    return VideoEncoding.Mpeg4;
            }
            throw Core.Contracts.Asserter.FailException("Unsupported video encoding: {0}", source);
        }

        public static Api.VideoResolution ToApiVideoResolution(Media.VideoResolution source)
        {
            return new Api.VideoResolution { Width = source.Width, Height = source.Height };
        }

        public static Media.VideoResolution ToVideoResolution(Api.VideoResolution source)
        {
            return new Media.VideoResolution(source.Width, source.Height);
        }

        /// <summary>
        /// Frame rate is rounded up because the API field is an integer: a limit of 12.5 becomes
        /// 13, while 25.0 stays 25. Encoding interval and bitrate are copied unchanged.
        /// </summary>
        public static VideoRateControl ToVideoRateControl(Media.VideoRateLimit source)
        {
            return new VideoRateControl
            {
                FrameRateLimit = (int)Math.Ceiling(source.FrameRateLimit),
                EncodingInterval = source.EncodingInterval,
                BitrateLimit = source.BitRateLimit
            };
        }

        /// <summary>
        /// Constructor order is bitrate, encoding interval, frame rate; a value sent through
        /// ToVideoRateControl and back keeps the rounded-up frame rate.
        /// </summary>
        public static Media.VideoRateLimit ToVideoRateLimit(VideoRateControl source)
        {
            return new Media.VideoRateLimit(
                source.BitrateLimit,
                source.EncodingInterval,
                source.FrameRateLimit);
        }

        /// <summary>
        /// Null gives null. Range arguments go in the order encoding interval, GOV length, frame
        /// rate, and each may be null through ToIntRange; missing resolutions stay null.
        /// </summary>
        public static Media.Mpeg4Options ToMpeg4Options(Api.Mpeg4Options source)
        {
            if (source == null)
            {
                return null;
            }
            // A device that lists no supported profiles gives an empty list.
            return new Media.Mpeg4Options(
                ToIntRange(source.EncodingIntervalRange),
                ToIntRange(source.GovLengthRange),
                ToIntRange(source.FrameRateRange),
                (source.Mpeg4ProfilesSupported ?? new Api.Mpeg4Profile[0]).Select(ToMpeg4Profile).ToArray(),
                ToVideoResolutions(source.ResolutionsAvailable));
        }

        /// <summary>
        /// Only the simple and advanced simple profiles map to SP and ASP; any other value throws.
        /// </summary>
        public static Api.Mpeg4Profile ToApiMpeg4Profile(Media.Mpeg4Profile source)
        {
            switch (source)
            {
                case Media.Mpeg4Profile.SimpleProfile:
                    return Api.Mpeg4Profile.SP;
                case Media.Mpeg4Profile.AdvancedSimpleProfile:
                    return Api.Mpeg4Profile.ASP;
            }
            throw Core.Contracts.Asserter.FailException("Unsupported MPEG-4 profile: {0}", source);
        }

        /// <summary>
        /// Inverse of ToApiMpeg4Profile; any API value other than SP or ASP throws.
        /// </summary>
        public static Media.Mpeg4Profile ToMpeg4Profile(Api.Mpeg4Profile source)
        {
            switch (source)
            {
                case Api.Mpeg4Profile.SP:
                    return Media.Mpeg4Profile.SimpleProfile;
                case Api.Mpeg4Profile.ASP:
                    return Media.Mpeg4Profile.AdvancedSimpleProfile;
            }
            throw Core.Contracts.Asserter.FailException("Unsupported MPEG-4 profile: {0}", source);
        }

        /// <summary>
        /// Null gives null; GOV length is copied and the profile goes through ToApiMpeg4Profile, so
        /// an unmapped profile throws.
        /// </summary>
        public static Api.Mpeg4Configuration ToApiMpeg4Configuration(Media.Mpeg4Configuration source)
        {
            if (source == null)
            {
                return null;
            }
            return new Api.Mpeg4Configuration
            {
                GovLength = source.GovLength,
                Mpeg4Profile = ToApiMpeg4Profile(source.Profile)
            };
        }

        /// <summary>
        /// Null gives null, so a configuration without MPEG-4 settings leaves them absent.
        /// </summary>
        public static Media.Mpeg4Configuration ToMpeg4Configuration(Api.Mpeg4Configuration source)
        {
            if (source == null)
            {
                return null;
            }
            return new Media.Mpeg4Configuration(
                source.GovLength,
                ToMpeg4Profile(source.Mpeg4Profile));
        }

        /// <summary>
        /// Null gives null; an H.264 profile outside the four mapped values throws.
        /// </summary>
        public static Media.H264Configuration ToH264Configuration(Api.H264Configuration source)
        {
            if (source == null)
            {
                return null;
            }
            return new Media.H264Configuration(
                source.GovLength,
                ToH264Profile(source.H264Profile));
        }

        /// <summary>
        /// Null gives null. Range arguments here go in the order encoding interval, frame rate, GOV
        /// length; a missing profile list becomes an empty array while missing resolutions stay
        /// null.
        /// </summary>
        public static Media.H264Options ToH264Options(Api.H264Options source)
        {
            if (source == null)
            {
                return null;
            }
            return new Media.H264Options(
                ToIntRange(source.EncodingIntervalRange),
                ToIntRange(source.FrameRateRange),
                ToIntRange(source.GovLengthRange),
                ToH264ProfilesSupported(source.H264ProfilesSupported),
                ToVideoResolutions(source.ResolutionsAvailable));
        }

        /// <summary>
        /// Baseline, Extended, High and Main map by name; any other value throws.
        /// </summary>
        public static Media.H264Profile ToH264Profile(Api.H264Profile source)
        {
            switch (source)
            {
                case Api.H264Profile.Baseline:
                    return H264Profile.Baseline;
                case Api.H264Profile.Extended:
                    return H264Profile.Extended;
                case Api.H264Profile.High:
                    return H264Profile.High;
                case Api.H264Profile.Main:
                    return H264Profile.Main;
            }
            throw Core.Contracts.Asserter.FailException("Unsupported H.264 profile: {0}", source);
        }

        /// <summary>
        /// Null gives null; GOV length is copied and the profile is mapped back through
        /// ToApiH264Profile.
        /// </summary>
        public static Api.H264Configuration ToApiH264Configuration(Media.H264Configuration source)
        {
            if (source == null)
            {
                return null;
            }
            return new Api.H264Configuration
            {
                GovLength = source.GovLength,
                H264Profile = ToApiH264Profile(source.Profile)
            };
        }

        /// <summary>
        /// Inverse of ToH264Profile over the same four profiles; any other value throws.
        /// </summary>
        public static Api.H264Profile ToApiH264Profile(Media.H264Profile source)
        {
            switch (source)
            {
                case Media.H264Profile.Baseline:
                    return Api.H264Profile.Baseline;
                case Media.H264Profile.Extended:
                    return Api.H264Profile.Extended;
                case Media.H264Profile.High:
                    return Api.H264Profile.High;
                case Media.H264Profile.Main:
                    return Api.H264Profile.Main;
            }
            throw Core.Contracts.Asserter.FailException("Unsupported H.264 profile: {0}", source);
        }

        /// <summary>
        /// Keeps only the source token; the source must not be null.
        /// </summary>
        public static AudioSourceId ToAudioSource(Api.AudioSource source)
        {
            return new AudioSourceId(source.token);
        }

        /// <summary>
        /// Null gives null; the configuration id comes from its token and the source id from
        /// SourceToken.
        /// </summary>
        public static AudioSourceConfiguration ToAudioSourceConfiguration(Api.AudioSourceConfiguration source)
        {
            if (source == null)
            {
                return null;
            }

            return new AudioSourceConfiguration(
                new AudioSourceConfigurationId(source.token),
                new AudioSourceId(source.SourceToken));
        }

        /// <summary>
        /// Null gives null; the encoding goes through ToAudioEncoding, which throws for values
        /// other than G711, G726 and AAC.
        /// </summary>
        public static AudioEncoderConfigurationInfo ToAudioEncoderConfigurationInfo(Api.AudioEncoderConfiguration source)
        {
            if (source == null)
            {
                return null;
            }

            return new AudioEncoderConfigurationInfo(
                new AudioEncoderConfigurationId(source.token),
                source.UseCount,
                ToAudioEncoding(source.Encoding));
        }

        public static VideoSourceId ToVideoSource(Api.VideoSource source)
        {
            return new VideoSourceId(source.token);
        }

        /// <summary>
        /// A missing configuration or a configuration without a token both give null, so no id is
        /// ever built from a null token.
        /// </summary>
        public static VideoSourceConfiguration ToVideoSourceConfiguration(Api.VideoSourceConfiguration source)
        {
            if (source?.token == null)
            {
                return null;
            }

            return new VideoSourceConfiguration(
                new VideoSourceConfigurationId(source.token),
                new VideoSourceId(source.SourceToken),
                source.Name);
        }

        /// <summary>
        /// Each codec's options are converted on their own; a codec the device does not offer
        /// arrives as null and stays null, while the source itself must not be null.
        /// </summary>
        public static VideoEncoderOptions ToVideoEncoderOptions(VideoEncoderConfigurationOptions source)
        {
            return new VideoEncoderOptions(
                ToH264Options(source.H264),
                ToJpegOptions(source.JPEG),
                ToMpeg4Options(source.MPEG4),
                ToIntRange(source.QualityRange));
        }

        /// <summary>
        /// Combines the token-based id, the converted configuration and the device's use count; the
        /// configuration must not be null because its token is read first.
        /// </summary>
        public static VideoEncoderConfigurationInfo ToInfo(Api.VideoEncoderConfiguration configuration)
        {
            var configurationId = new VideoEncoderConfigurationId(configuration.token);
            var videoEncoderConfiguration = ToVideoEncoderConfiguration(configuration);

            return new VideoEncoderConfigurationInfo(configurationId, videoEncoderConfiguration, configuration.UseCount);
        }

        /// <summary>
        /// Same mapping as ToAudioEncoderConfigurationInfo but without its null check, so the
        /// configuration must not be null.
        /// </summary>
        public static AudioEncoderConfigurationInfo ToInfo(Api.AudioEncoderConfiguration configuration)
        {
            return new AudioEncoderConfigurationInfo(
                new AudioEncoderConfigurationId(configuration.token),
                configuration.UseCount,
                ToAudioEncoding(configuration.Encoding));
        }

        /// <summary>
        /// Unlike the video and profile switches, an unknown value throws
        /// ArgumentOutOfRangeException naming the parameter.
        /// </summary>
        public static Media.AudioEncoding ToAudioEncoding(Api.AudioEncoding encoding)
        {
            switch (encoding)
            {
                case Api.AudioEncoding.G711:
                    return Media.AudioEncoding.G711;
                case Api.AudioEncoding.G726:
                    return Media.AudioEncoding.G726;
                case Api.AudioEncoding.AAC:
                    return Media.AudioEncoding.Aac;
                default:
                    throw new ArgumentOutOfRangeException(nameof(encoding));
            }
        }

        /// <summary>
        /// Null gives null. Resolution and rate control are converted without null checks, so the
        /// device configuration must contain them; the MPEG-4 and H.264 parts may be null.
        /// </summary>
        public static VideoEncoderConfiguration ToVideoEncoderConfiguration(Api.VideoEncoderConfiguration configuration)
        {
            if (configuration == null)
            {
                return null;
            }
            return new VideoEncoderConfiguration
                (
                configuration.Name,
                ToVideoEncoding(configuration.Encoding),
                ToVideoResolution(configuration.Resolution),
                configuration.Quality,
                ToVideoRateLimit(configuration.RateControl),
                ToMpeg4Configuration(configuration.MPEG4),
                ToH264Configuration(configuration.H264)
                );
        }

        /// <summary>
        /// The id supplies the token, quality is cast to float, and frame rate goes through
        /// ToVideoRateControl, so it is rounded up.
        /// </summary>
        public static Api.VideoEncoderConfiguration ToApiVideoEncoderConfiguration(VideoEncoderConfigurationId id, Media.VideoEncoderConfiguration configuration)
        {
            return new Api.VideoEncoderConfiguration
            {
                token = id.Token,
                Name = configuration.Name,
                Encoding = ToApiVideoEncoding(configuration.VideoEncoding),
                Resolution = ToApiVideoResolution(configuration.VideoResolution),
                Quality = (float)configuration.Quality,
                RateControl = ToVideoRateControl(configuration.VideoRateLimit),
                H264 = ToApiH264Configuration(configuration.H264Configuration),
                MPEG4 = ToApiMpeg4Configuration(configuration.Mpeg4Configuration)
            };
        }

        /// <summary>
        /// Null gives null; Min and Max are copied as given, without checking their order.
        /// </summary>
        public static Media.IntRange ToIntRange(Api.IntRange source)
        {
            if (source == null)
            {
                return null;
            }
            return new Media.IntRange(source.Min, source.Max);
        }

        /// <summary>
        /// A null response, missing ProfileCapabilities or a count sent without
        /// MaximumNumberOfProfilesSpecified all give null, meaning no count was reported.
        /// </summary>
        public static Media.ServiceCapabilities ToServiceCapabilities(Capabilities4 response)
        {
            int? maximumNumberOfProfiles = null;

            var profileCapabilities = response?.ProfileCapabilities;
            if ((profileCapabilities != null) && profileCapabilities.MaximumNumberOfProfilesSpecified)
            {
                maximumNumberOfProfiles = profileCapabilities.MaximumNumberOfProfiles;
            }

            return new ServiceCapabilities(maximumNumberOfProfiles);
        }

        /// <summary>
        /// Keeps only the output token; the output must not be null.
        /// </summary>
        public static AudioOutputId ToAudioOutputId(Api.AudioOutput output)
        {
            return new AudioOutputId(output.token);
        }

        /// <summary>
        /// Null gives null; JPEG options carry encoding interval and frame rate ranges and
        /// resolutions, with no GOV length.
        /// </summary>
        private static Media.JpegOptions ToJpegOptions(Api.JpegOptions source)
        {
            if (source == null)
            {
                return null;
            }
            return new Media.JpegOptions(
                ToIntRange(source.EncodingIntervalRange),
                ToIntRange(source.FrameRateRange),
                ToVideoResolutions(source.ResolutionsAvailable));
        }

        /// <summary>
        /// Null gives null rather than an empty array, unlike ToH264ProfilesSupported.
        /// </summary>
        private static Media.VideoResolution[] ToVideoResolutions(IEnumerable<Api.VideoResolution> resolutions)
        {
            if (resolutions == null)
            {
                return null;
            }
            return resolutions.Select(ToVideoResolution).ToArray();
        }

        /// <summary>
        /// Null gives an empty array, so callers can enumerate the profiles without a null check;
        /// each value goes through ToH264Profile and can throw.
        /// </summary>
        private static Media.H264Profile[] ToH264ProfilesSupported(IEnumerable<Api.H264Profile> source)
        {
            if (source == null)
            {
                return new Media.H264Profile[0];
            }
            return source.Select(ToH264Profile).ToArray();
        }
    }
}
