// Part of the camera stand-in: the ONVIF PTZ service of the camera's one PTZ node. Moves are taken
// for profiles that hold the PTZ configuration (see the media service's AddPTZConfiguration).
using System.Collections.Generic;
using System.Linq;
using static CameraStandIn.OnvifSoap;

namespace CameraStandIn
{
    internal static class OnvifPtzService
    {
        /// <summary>
        /// Two fixed presets; no operation here adds or removes one, unlike a real device's
        /// SetPreset and RemovePreset.
        /// </summary>
        private static readonly Dictionary<string, string> Presets = new Dictionary<string, string> { { "Preset_1", "Home" }, { "Preset_2", "Door" } };

        public static string Answer(SoapRequest request)
        {
            var name = request.Name;
            switch (name)
            {
                case "GetNodes":
                    return Element("tptz:GetNodesResponse", NodeXml("tptz:PTZNode"));
                case "GetNode":
                    if (request.Value("NodeToken") != CameraState.PtzNodeToken)
                    {
                        throw OnvifFault.InvalidArgVal("NoEntity", "No such PTZ node.");
                    }

                    return Element("tptz:GetNodeResponse", NodeXml("tptz:PTZNode"));
                case "GetConfigurations":
                    return Element("tptz:GetConfigurationsResponse", ConfigurationXml("tptz:PTZConfiguration"));
                case "GetPresets":
                    PtzProfile(request);
                    return Element("tptz:GetPresetsResponse", string.Concat(Presets.Select(p => Element("tptz:Preset", Text("tt:Name", p.Value), Attribute("token", p.Key)))));
                case "GotoPreset":
                    PtzProfile(request);
                    if (!Presets.ContainsKey(request.Value("PresetToken") ?? string.Empty))
                    {
                        throw OnvifFault.InvalidArgVal("NoToken", "No such preset.");
                    }

                    return Element("tptz:GotoPresetResponse", string.Empty);
                case "AbsoluteMove":
                case "RelativeMove":
                case "ContinuousMove":
                case "Stop":
                    PtzProfile(request);
                    // These moves and Stop only check that the profile holds the PTZ configuration
                    // and answer empty; no position is kept or changed, whereas a real ONVIF PTZ
                    // device moves its head.
                    return Element("tptz:" + name + "Response", string.Empty);
                default:
                    return null;
            }
        }

        public static string ConfigurationXml(string name)
        {
            var token = CameraState.PtzConfigurationToken;
            var useCount = CameraState.Profiles.Values.Count(p => p.PtzConfigurationToken == token);
            return Element(name, Text("tt:Name", token) + Text("tt:UseCount", useCount) + Text("tt:NodeToken", CameraState.PtzNodeToken), Attribute("token", token));
        }

        private static string NodeXml(string name)
        {
            return Element(name, Text("tt:Name", "Dome"), Attribute("token", CameraState.PtzNodeToken));
        }

        private static void PtzProfile(SoapRequest request)
        {
            if (OnvifMediaService.Profile(request).PtzConfigurationToken == null)
            {
                throw OnvifFault.InvalidArgVal("NoPTZProfile", "The profile holds no PTZ configuration.");
            }
        }
    }
}
