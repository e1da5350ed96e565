// Part of the camera stand-in: the ONVIF device service (device information, scopes, users,
// network settings, capabilities, logs and relay outputs).
using System.Collections.Concurrent;
using System.Linq;
using static CameraStandIn.OnvifSoap;

namespace CameraStandIn
{
    /// <summary>
    /// Answers device-service calls by name, mostly with fixed made-up values where a real ONVIF
    /// device reports its own state. Only the relay output's settings and logical state are kept,
    /// in a dictionary that the Set calls overwrite and GetRelayOutputs reads back.
    /// </summary>
    internal static class OnvifDeviceService
    {
        private const string RelayToken = "RelayOutput_1";

        private static readonly ConcurrentDictionary<string, string> Relay = new ConcurrentDictionary<string, string>
        {
            ["Mode"] = "Bistable",
            ["DelayTime"] = "PT1S",
            ["IdleState"] = "open",
            ["LogicalState"] = "inactive",
        };

        public static string Answer(SoapRequest request)
        {
            var settings = Program.Settings;
            switch (request.Name)
            {
                case "GetCapabilities":
                    // The Category argument of GetCapabilities is not read, so every call gets the
                    // same four service addresses.
                    return Element("tds:GetCapabilitiesResponse", Element(
                        "tds:Capabilities",
                        XAddr("tt:Device", "device_service") + XAddr("tt:Events", "event_service") + XAddr("tt:Media", "media_service") + XAddr("tt:PTZ", "ptz_service")));
                case "GetDeviceInformation":
                    return Element(
                        "tds:GetDeviceInformationResponse",
                        Text("tds:Manufacturer", "Stand-in Camera Maker") + Text("tds:Model", "SC-100 Stand-in") + Text("tds:FirmwareVersion", "1.0.0")
                        + Text("tds:SerialNumber", "SC100000001") + Text("tds:HardwareId", "SC100-HW1"));
                case "GetScopes":
                    var scopes = new[] { "onvif://www.onvif.org/type/video_encoder", "onvif://www.onvif.org/type/audio_encoder", "onvif://www.onvif.org/type/ptz", "onvif://www.onvif.org/name/StandInCamera", "onvif://www.onvif.org/hardware/SC-100" }.ToList();
                    if (!settings.Options.Contains("--no-profile-s"))
                    {
                        scopes.Add("onvif://www.onvif.org/Profile/Streaming");
                    }

                    return Element("tds:GetScopesResponse", string.Concat(scopes.Select(s => Element("tds:Scopes", Text("tt:ScopeDef", "Fixed") + Text("tt:ScopeItem", s)))));
                case "GetUsers":
                    return Element("tds:GetUsersResponse", Element("tds:User", Text("tt:Username", settings.User) + Text("tt:UserLevel", "Administrator")));
                case "GetNetworkInterfaces":
                    var ipv4 = Element("tt:Config", Element("tt:Manual", Text("tt:Address", settings.Address) + Text("tt:PrefixLength", 8)) + Text("tt:DHCP", false));
                    return Element("tds:GetNetworkInterfacesResponse", Element(
                        "tds:NetworkInterfaces",
                        Text("tt:Enabled", true) + Element("tt:Info", Text("tt:Name", "eth0") + Text("tt:HwAddress", "02:00:5e:10:00:01") + Text("tt:MTU", 1500))
                        + Element("tt:IPv4", Text("tt:Enabled", true) + ipv4),
                        Attribute("token", "eth0")));
                case "GetNetworkDefaultGateway":
                    var gateway = settings.Address.GetAddressBytes();
                    gateway[gateway.Length - 1] = 254;
                    return Element("tds:GetNetworkDefaultGatewayResponse", Element("tds:NetworkGateway", Text("tt:IPv4Address", new System.Net.IPAddress(gateway))));
                case "GetNetworkProtocols":
                    return Element(
                        "tds:GetNetworkProtocolsResponse",
                        Protocol("HTTP", true, settings.Port) + Protocol("HTTPS", false, 443) + Protocol("RTSP", true, 554));
                case "GetSystemSupportInformation":
                    return Element("tds:GetSystemSupportInformationResponse", Element("tds:SupportInformation", Text("tt:String", "Stand-in camera SC-100, firmware 1.0.0, no faults recorded.")));
                case "GetSystemLog":
                    // The log is made up at each call from the current time and the requested
                    // LogType, not read from any record.
                    return Element("tds:GetSystemLogResponse", Element("tds:SystemLog", Text("tt:String", Now + " camera started\n" + Now + " " + request.Value("LogType") + " log read")));
                case "GetServiceCapabilities":
                    return Element("tds:GetServiceCapabilitiesResponse", Element("tds:Capabilities", Element("tds:Security", string.Empty, "HttpDigest=\"true\" UsernameToken=\"false\"")));
                case "GetRelayOutputs":
                    return Element("tds:GetRelayOutputsResponse", Element(
                        "tds:RelayOutputs",
                        Element("tt:Properties", Text("tt:Mode", Relay["Mode"]) + Text("tt:DelayTime", Relay["DelayTime"]) + Text("tt:IdleState", Relay["IdleState"])),
                        Attribute("token", RelayToken)));
                case "SetRelayOutputSettings":
                    CheckRelay(request);
                    Relay["Mode"] = request.Value("Mode");
                    Relay["DelayTime"] = request.Value("DelayTime");
                    Relay["IdleState"] = request.Value("IdleState");
                    return Element("tds:SetRelayOutputSettingsResponse", string.Empty);
                case "SetRelayOutputState":
                    CheckRelay(request);
                    Relay["LogicalState"] = request.Value("LogicalState");
                    return Element("tds:SetRelayOutputStateResponse", string.Empty);
                default:
                    return null;
            }
        }

        private static string XAddr(string name, string service)
        {
            return Element(name, Text("tt:XAddr", Program.Settings.BaseUrl + "/onvif/" + service));
        }

        private static string Protocol(string name, bool enabled, int port)
        {
            return Element("tds:NetworkProtocols", Text("tt:Name", name) + Text("tt:Enabled", enabled) + Text("tt:Port", port));
        }

        private static void CheckRelay(SoapRequest request)
        {
            if (request.Value("RelayOutputToken") != RelayToken)
            {
                throw OnvifFault.InvalidArgVal("RelayToken", "No such relay output.");
            }
        }
    }
}
