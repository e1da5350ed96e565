// Part of the camera stand-in: the ONVIF media service. Profiles and video encoder settings live
// in CameraState, so what CreateProfile, Add*/Remove*Configuration, DeleteProfile and
// SetVideoEncoderConfiguration change is what later calls (and the streams) see.
using System;
using System.Globalization;
using System.Linq;
using static CameraStandIn.OnvifSoap;

namespace CameraStandIn
{
    /// <summary>
    /// Answers media-service calls by name from the shared CameraState. Sources, audio
    /// configurations and multicast settings are fixed values. A profile holds only configuration
    /// tokens, and these are expanded into XML from CameraState each time the profile is returned,
    /// so use counts are recomputed across all profiles.
    /// </summary>
    internal static class OnvifMediaService
    {
        private const int MaximumNumberOfProfiles = 16;

        private static readonly object ProfileLock = new object();

        public static string Answer(SoapRequest request)
        {
            var name = request.Name;
            switch (name)
            {
                case "GetServiceCapabilities":
                    return Element("trt:GetServiceCapabilitiesResponse", Element(
                        "trt:Capabilities",
                        Element("trt:ProfileCapabilities", string.Empty, Attribute("MaximumNumberOfProfiles", MaximumNumberOfProfiles))
                        + Element("trt:StreamingCapabilities", string.Empty, "RTPMulticast=\"false\" RTP_TCP=\"true\" RTP_RTSP_TCP=\"true\"")));
                case "GetVideoSources":
                    // The video source is fixed at 1280x720 and 30 frames a second, whatever
                    // encoder settings are set.
                    return Element("trt:GetVideoSourcesResponse", Element(
                        "trt:VideoSources",
                        Text("tt:Framerate", 30) + Element("tt:Resolution", Text("tt:Width", 1280) + Text("tt:Height", 720)),
                        Attribute("token", CameraState.VideoSourceToken)));
                case "GetAudioSources":
                    return Element("trt:GetAudioSourcesResponse", Element("trt:AudioSources", Text("tt:Channels", 1), Attribute("token", CameraState.AudioSourceToken)));
                case "GetAudioOutputs":
                    return Element("trt:GetAudioOutputsResponse", Element("trt:AudioOutputs", string.Empty, Attribute("token", CameraState.AudioOutputToken)));
                case "GetProfiles":
                    return Element("trt:GetProfilesResponse", string.Concat(CameraState.Profiles.Values.OrderBy(p => !p.Fixed).ThenBy(p => p.Token, StringComparer.Ordinal).Select(p => ProfileXml("trt:Profiles", p))));
                case "GetProfile":
                    return Element("trt:GetProfileResponse", ProfileXml("trt:Profile", Profile(request)));
                case "CreateProfile":
                    return Element("trt:CreateProfileResponse", ProfileXml("trt:Profile", CreateProfile(request.Value("Name"), request.Value("Token"))));
                case "DeleteProfile":
                    var deleted = Profile(request);
                    if (deleted.Fixed)
                    {
                        throw new OnvifFault(true, "Action", "DeletionOfFixedProfile", "A fixed profile cannot be deleted.");
                    }

                    MediaProfileState removed;
                    CameraState.Profiles.TryRemove(deleted.Token, out removed);
                    return Element("trt:DeleteProfileResponse", string.Empty);
                case "GetVideoSourceConfigurations":
                // Only the GetCompatible variants check the profile token. Every variant returns
                // the same configurations whatever profile is named.
                case "GetCompatibleVideoSourceConfigurations":
                    CheckProfile(request);
                    return Element("trt:" + name + "Response", VideoSourceConfigurationXml("trt:Configurations"));
                case "GetAudioSourceConfigurations":
                case "GetCompatibleAudioSourceConfigurations":
                    CheckProfile(request);
                    return Element("trt:" + name + "Response", AudioSourceConfigurationXml("trt:Configurations"));
                case "GetAudioEncoderConfigurations":
                case "GetCompatibleAudioEncoderConfigurations":
                    CheckProfile(request);
                    return Element("trt:" + name + "Response", AudioEncoderConfigurationXml("trt:Configurations"));
                case "GetVideoEncoderConfigurations":
                case "GetCompatibleVideoEncoderConfigurations":
                    CheckProfile(request);
                    return Element("trt:" + name + "Response", string.Concat(CameraState.VideoEncoders.Values.OrderBy(e => e.Token, StringComparer.Ordinal).Select(e => VideoEncoderConfigurationXml("trt:Configurations", e))));
                case "GetVideoEncoderConfiguration":
                    return Element("trt:GetVideoEncoderConfigurationResponse", VideoEncoderConfigurationXml("trt:Configuration", VideoEncoder(request.Value("ConfigurationToken"))));
                case "GetVideoEncoderConfigurationOptions":
                    return Element("trt:GetVideoEncoderConfigurationOptionsResponse", VideoEncoderOptionsXml(request));
                case "SetVideoEncoderConfiguration":
                    SetVideoEncoderConfiguration(request.Element("Configuration"));
                    return Element("trt:SetVideoEncoderConfigurationResponse", string.Empty);
                case "AddVideoSourceConfiguration":
                case "AddVideoEncoderConfiguration":
                case "AddAudioSourceConfiguration":
                case "AddAudioEncoderConfiguration":
                case "AddPTZConfiguration":
                case "RemoveAudioSourceConfiguration":
                case "RemoveAudioEncoderConfiguration":
                    ChangeProfile(request);
                    return Element("trt:" + name + "Response", string.Empty);
                case "GetStreamUri":
                    var profile = Profile(request);
                    // Only a Protocol of "HTTP" changes the scheme. Any other protocol or
                    // transport gives an rtsp URI on the same settings port, with the profile
                    // token escaped into the query.
                    var scheme = request.Value("Protocol") == "HTTP" ? "http" : "rtsp";
                    var uri = scheme + "://" + Program.Settings.Address + ":" + Program.Settings.Port + "/telvonex-media/media.amp?profile=" + Uri.EscapeDataString(profile.Token);
                    return Element("trt:GetStreamUriResponse", Element(
                        "trt:MediaUri",
                        Text("tt:Uri", uri) + Text("tt:InvalidAfterConnect", false) + Text("tt:InvalidAfterReboot", false) + Text("tt:Timeout", "PT60S")));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The profile the request's ProfileToken names; an unknown token is the NoProfile fault.
        /// </summary>
        public static MediaProfileState Profile(SoapRequest request)
        {
            MediaProfileState profile;
            var token = request.Value("ProfileToken");
            if (token == null || !CameraState.Profiles.TryGetValue(token, out profile))
            {
                throw OnvifFault.InvalidArgVal("NoProfile", "The requested profile token " + token + " does not exist.");
            }

            return profile;
        }

        private static void CheckProfile(SoapRequest request)
        {
            if (request.Name.StartsWith("GetCompatible", StringComparison.Ordinal))
            {
                Profile(request);
            }
        }

        private static MediaProfileState CreateProfile(string name, string token)
        {
            lock (ProfileLock)
            {
                if (CameraState.Profiles.Count >= MaximumNumberOfProfiles)
                {
                    throw new OnvifFault(false, "Action", "MaxNVTProfiles", "The maximum number of media profiles has been reached.");
                }

                token = string.IsNullOrEmpty(token) ? "Profile_" + Guid.NewGuid().ToString("N").Substring(0, 8) : token;
                var profile = new MediaProfileState { Token = token, Name = name };
                if (!CameraState.Profiles.TryAdd(token, profile))
                {
                    throw OnvifFault.InvalidArgVal("ProfileExists", "A profile with the token " + token + " exists already.");
                }

                return profile;
            }
        }

        private static void ChangeProfile(SoapRequest request)
        {
            var profile = Profile(request);
            var token = request.Value("ConfigurationToken");
            switch (request.Name)
            {
                case "AddVideoSourceConfiguration":
                    // Every configuration kind except the video encoder has exactly one token, and
                    // any other token is the NoConfig fault.
                    profile.VideoSourceConfigurationToken = Known(token, CameraState.VideoSourceConfigurationToken);
                    break;
                case "AddVideoEncoderConfiguration":
                    profile.VideoEncoderConfigurationToken = VideoEncoder(token).Token;
                    break;
                case "AddAudioSourceConfiguration":
                    profile.AudioSourceConfigurationToken = Known(token, CameraState.AudioSourceConfigurationToken);
                    break;
                case "AddAudioEncoderConfiguration":
                    profile.AudioEncoderConfigurationToken = Known(token, CameraState.AudioEncoderConfigurationToken);
                    break;
                case "AddPTZConfiguration":
                    profile.PtzConfigurationToken = Known(token, CameraState.PtzConfigurationToken);
                    break;
                case "RemoveAudioSourceConfiguration":
                    profile.AudioSourceConfigurationToken = null;
                    break;
                case "RemoveAudioEncoderConfiguration":
                    profile.AudioEncoderConfigurationToken = null;
                    break;
            }
        }

        private static string Known(string token, string knownToken)
        {
            if (token != knownToken)
            {
                throw OnvifFault.InvalidArgVal("NoConfig", "The configuration " + token + " does not exist.");
            }

            return token;
        }

        private static VideoEncoderState VideoEncoder(string token)
        {
            VideoEncoderState encoder;
            if (token == null || !CameraState.VideoEncoders.TryGetValue(token, out encoder))
            {
                throw OnvifFault.InvalidArgVal("NoConfig", "The configuration " + token + " does not exist.");
            }

            return encoder;
        }

        private static void SetVideoEncoderConfiguration(System.Xml.XmlElement configuration)
        {
            var encoder = VideoEncoder(configuration?.GetAttribute("token"));
            Func<string, string> value = localName => SoapRequest.Find(configuration, localName)?.InnerText;
            var encoding = value("Encoding");
            int width = int.Parse(value("Width"), CultureInfo.InvariantCulture), height = int.Parse(value("Height"), CultureInfo.InvariantCulture);
            // Only H264 or JPEG at one of the three listed resolutions is accepted. For example,
            // H264 at 800x600 gives the ConfigModify fault.
            if ((encoding != "H264" && encoding != "JPEG") || !Resolutions.Any(r => r[0] == width && r[1] == height))
            {
                throw OnvifFault.InvalidArgVal("ConfigModify", "The encoder does not offer " + encoding + " at " + width + "x" + height + ".");
            }

            lock (encoder)
            {
                encoder.Encoding = encoding;
                encoder.Width = width;
                encoder.Height = height;
                encoder.Quality = float.Parse(value("Quality"), CultureInfo.InvariantCulture);
                // A FrameRateLimit above 30 is cut to 30 (60 gives 30), and an absent one is 30.
                // An absent GovLength is 32 for H264 and 0 for JPEG. Bitrate and multicast values
                // in the request are not stored.
                encoder.FrameRateLimit = Math.Min(30, int.Parse(value("FrameRateLimit") ?? "30", CultureInfo.InvariantCulture));
                encoder.GovLength = encoding == "H264" ? int.Parse(value("GovLength") ?? "32", CultureInfo.InvariantCulture) : 0;
            }
        }

        private static readonly int[][] Resolutions = { new[] { 1280, 720 }, new[] { 640, 480 }, new[] { 320, 240 } };

        private static string VideoEncoderOptionsXml(SoapRequest request)
        {
            var token = request.Value("ConfigurationToken");
            if (token != null)
            {
                VideoEncoder(token);
            }

            var resolutions = string.Concat(Resolutions.Select(r => Element("tt:ResolutionsAvailable", Text("tt:Width", r[0]) + Text("tt:Height", r[1]))));
            var frameRate = Range("tt:FrameRateRange", 1, 30) + Range("tt:EncodingIntervalRange", 1, 1);
            if (Program.Settings.Options.Contains("--mpeg4-only"))
            {
                return Element("trt:Options", Range("tt:QualityRange", 0, 10) + Element("tt:MPEG4", resolutions + Range("tt:GovLengthRange", 1, 255) + frameRate + Text("tt:Mpeg4ProfilesSupported", "SP")));
            }

            return Element(
                "trt:Options",
                Range("tt:QualityRange", 0, 10) + Element("tt:JPEG", resolutions + frameRate)
                + Element("tt:H264", resolutions + Range("tt:GovLengthRange", 1, 255) + frameRate + Text("tt:H264ProfilesSupported", "Baseline") + Text("tt:H264ProfilesSupported", "Main")));
        }

        private static string Range(string name, int min, int max)
        {
            return Element(name, Text("tt:Min", min) + Text("tt:Max", max));
        }

        private static int UseCount(Func<MediaProfileState, string> token, string configurationToken)
        {
            return CameraState.Profiles.Values.Count(p => token(p) == configurationToken);
        }

        private static string ProfileXml(string name, MediaProfileState profile)
        {
            var content = Text("tt:Name", profile.Name);
            if (profile.VideoSourceConfigurationToken != null)
            {
                content += VideoSourceConfigurationXml("tt:VideoSourceConfiguration");
            }

            if (profile.AudioSourceConfigurationToken != null)
            {
                content += AudioSourceConfigurationXml("tt:AudioSourceConfiguration");
            }

            VideoEncoderState encoder;
            if (profile.VideoEncoderConfigurationToken != null && CameraState.VideoEncoders.TryGetValue(profile.VideoEncoderConfigurationToken, out encoder))
            {
                content += VideoEncoderConfigurationXml("tt:VideoEncoderConfiguration", encoder);
            }

            if (profile.AudioEncoderConfigurationToken != null)
            {
                content += AudioEncoderConfigurationXml("tt:AudioEncoderConfiguration");
            }

            if (profile.PtzConfigurationToken != null)
            {
                content += OnvifPtzService.ConfigurationXml("tt:PTZConfiguration");
            }

            return Element(name, content, Attribute("token", profile.Token) + " " + Attribute("fixed", profile.Fixed ? "true" : "false"));
        }

        private static string ConfigurationEntity(string token, Func<MediaProfileState, string> profileToken)
        {
            return Text("tt:Name", token) + Text("tt:UseCount", UseCount(profileToken, token));
        }

        private static string VideoSourceConfigurationXml(string name)
        {
            var token = CameraState.VideoSourceConfigurationToken;
            return Element(
                name,
                ConfigurationEntity(token, p => p.VideoSourceConfigurationToken) + Text("tt:SourceToken", CameraState.VideoSourceToken)
                + Element("tt:Bounds", string.Empty, "x=\"0\" y=\"0\" width=\"1280\" height=\"720\""),
                Attribute("token", token));
        }

        private static string AudioSourceConfigurationXml(string name)
        {
            var token = CameraState.AudioSourceConfigurationToken;
            return Element(name, ConfigurationEntity(token, p => p.AudioSourceConfigurationToken) + Text("tt:SourceToken", CameraState.AudioSourceToken), Attribute("token", token));
        }

        private static string AudioEncoderConfigurationXml(string name)
        {
            var token = CameraState.AudioEncoderConfigurationToken;
            return Element(
                name,
                ConfigurationEntity(token, p => p.AudioEncoderConfigurationToken) + Text("tt:Encoding", "G711") + Text("tt:Bitrate", 64) + Text("tt:SampleRate", 8)
                + MulticastXml() + Text("tt:SessionTimeout", "PT60S"),
                Attribute("token", token));
        }

        private static string VideoEncoderConfigurationXml(string name, VideoEncoderState encoder)
        {
            lock (encoder)
            {
                // BitrateLimit and EncodingInterval are always reported as 4096 and 1, whatever
                // was set.
                var content = ConfigurationEntity(encoder.Token, p => p.VideoEncoderConfigurationToken) + Text("tt:Encoding", encoder.Encoding)
                              + Element("tt:Resolution", Text("tt:Width", encoder.Width) + Text("tt:Height", encoder.Height)) + Text("tt:Quality", encoder.Quality)
                              + Element("tt:RateControl", Text("tt:FrameRateLimit", encoder.FrameRateLimit) + Text("tt:EncodingInterval", 1) + Text("tt:BitrateLimit", 4096));
                if (encoder.Encoding == "H264")
                {
                    content += Element("tt:H264", Text("tt:GovLength", encoder.GovLength) + Text("tt:H264Profile", "Main"));
                }

                return Element(name, content + MulticastXml() + Text("tt:SessionTimeout", "PT60S"), Attribute("token", encoder.Token));
            }
        }

        private static string MulticastXml()
        {
            return Element(
                "tt:Multicast",
                Element("tt:Address", Text("tt:Type", "IPv4") + Text("tt:IPv4Address", "0.0.0.0")) + Text("tt:Port", 0) + Text("tt:TTL", 1) + Text("tt:AutoStart", false));
        }
    }
}
