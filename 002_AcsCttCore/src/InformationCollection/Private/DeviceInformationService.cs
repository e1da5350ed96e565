/*
 * Gathers a device's identity and capabilities into one DeviceInformation record. GetAsync queries
 * the device service for identity, network interfaces and service capabilities, the capabilities
 * service for media capabilities, and the media service for video sources. It then builds the
 * record and logs it at debug level. The MAC address and service capabilities are optional: their
 * ONVIF response errors are logged and replaced by an empty string or null. Failures of the other
 * queries propagate to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Logging;
using Telvonex.Core.Logging;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;
using Telvonex.Onvif.Media;
using Server.Streaming.MediaStreamingClient;
using DeviceInformation = AcsCtt.Core.InformationCollection.DeviceInformation;

namespace AcsCtt.Core.InformationCollection.Private
{
    class DeviceInformationService : IDeviceInformationService
    {
        private readonly IOnvifDeviceService onvifDeviceService;
        private readonly IOnvifMediaService onvifMediaService;
        private readonly IOnvifDeviceMediaCapabilitiesService mediaCapabilitiesService;

        public DeviceInformationService(IOnvifDeviceService onvifDeviceService, IOnvifMediaService onvifMediaService, IOnvifDeviceMediaCapabilitiesService mediaCapabilitiesService)
        {
            this.onvifDeviceService = onvifDeviceService;
            this.onvifMediaService = onvifMediaService;
            this.mediaCapabilitiesService = mediaCapabilitiesService;
        }

        /// <summary>
        /// Awaits each query in turn rather than in parallel, so the total time is the sum of the
        /// round trips and a failure stops the later ones.
        /// </summary>
        public async Task<DeviceInformation> GetAsync(OnvifDevice device, CancellationToken ct)
        {
            var deviceInformationResponse = await onvifDeviceService.GetDeviceInformationAsync(device, ct);
            string macAddress = await GetMacAddressAsync(device, ct);
            MediaCapabilities mediaCapabilities = await mediaCapabilitiesService.GetCapabilitiesAsync(device, true, ct);
            DeviceServiceCapabilities deviceServiceCapabilities = await GetDeviceServiceCapabilities(device, ct);
            IReadOnlyList<VideoSourceId> videoSources = await onvifMediaService.GetVideoSourcesAsync(device, ct);
            // Only the count of this list is used, as the number of video sources in the record.
            var videoSourcesList = videoSources.ToList();
            DeviceInformation deviceInformation = CreateDeviceInformation(deviceInformationResponse, mediaCapabilities, deviceServiceCapabilities, videoSourcesList, macAddress);
            LogDeviceInformation(deviceInformation);
            return deviceInformation;
        }

        /// <summary>
        /// Returns null instead of throwing when the device rejects the request with an ONVIF
        /// response error; null later maps to Unknown digest support.
        /// </summary>
        private async Task<DeviceServiceCapabilities> GetDeviceServiceCapabilities(OnvifDevice device, CancellationToken ct)
        {
            DeviceServiceCapabilities deviceServiceCapabilities = null;
            try
            {
                deviceServiceCapabilities = await onvifDeviceService.GetServiceCapabilitiesAsync(device, ct);
            }
            catch (OnvifResponseException onvifResponseException)
            {
                Log.Info("Device service capabilities unavailable");
                Log.Debug(onvifResponseException);
            }
            return deviceServiceCapabilities;
        }

        /// <summary>
        /// Falls back to an empty string on an ONVIF response error, so a device that refuses this
        /// query still yields a record.
        /// </summary>
        private async Task<string> GetMacAddressAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                var networkInterface = await onvifDeviceService.GetNetworkInterfacesAsync(device, ct);
                return ParseMacAddress(networkInterface);
            }
            catch (OnvifResponseException onvifResponseException)
            {
                Log.Warn("Unable to obtain device MAC address: {0}", onvifResponseException);
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the identity fields from the device response and takes microphone and speaker
        /// presence from the audio capabilities.
        /// </summary>
        private static DeviceInformation CreateDeviceInformation(Telvonex.Onvif.Devices.DeviceInformation source, MediaCapabilities mediaCapabilities, DeviceServiceCapabilities deviceServiceCapabilities, IEnumerable<VideoSourceId> videoSources, string macAddress)
        {
            var digestAuthenticationSupport = GetDigestAuthenticationSupport(deviceServiceCapabilities);
            return new DeviceInformation(source.Manufacturer, source.Model, source.FirmwareVersion, source.HardwareId, macAddress, source.SerialNumber, digestAuthenticationSupport, videoSources.Count(), mediaCapabilities.Audio.HasMicrophone, mediaCapabilities.Audio.HasSpeaker);
        }

        /// <summary>
        /// Three-way result: null capabilities give Unknown, a false digest flag gives No, and
        /// anything else gives Yes.
        /// </summary>
        private static DigestAuthenticationSupport GetDigestAuthenticationSupport(DeviceServiceCapabilities deviceServiceCapabilities)
        {
            if (deviceServiceCapabilities == null)
                return DigestAuthenticationSupport.Unknown;
            if (!deviceServiceCapabilities.SecurityCapabilities.IsDigestAuthenticationSupported)
                return DigestAuthenticationSupport.No;
            return DigestAuthenticationSupport.Yes;
        }

        private static void LogDeviceInformation(DeviceInformation info)
        {
            // Logged at debug level, so the full record appears only when debug output is enabled.
            Log.Debug("Device information:\n{0}", LogBuilderUtility.BuildLog(info));
        }

        /// <summary>
        /// Only the first network interface is used. A null or empty list, or a missing Info, gives
        /// an empty string without the warning that an empty address produces.
        /// </summary>
        private static string ParseMacAddress(NetworkInterfaceInformation networkInterface)
        {
            if (networkInterface.NetworkInterfaces == null ||
                !networkInterface.NetworkInterfaces.Any() ||
                networkInterface.NetworkInterfaces[0].Info == null)
            {
                return string.Empty;
            }
            string macAddressFromInterfaceInformation = networkInterface.NetworkInterfaces[0].Info.HwAddress;
            if (string.IsNullOrEmpty(macAddressFromInterfaceInformation))
            {
                Log.Warn("MAC address is empty");
                return string.Empty;
            }
            // Normalises to upper case with no separators, so 00:1a:2b-3C:4d:5E becomes
            // 001A2B3C4D5E.
            macAddressFromInterfaceInformation = macAddressFromInterfaceInformation.ToUpperInvariant();
            macAddressFromInterfaceInformation = macAddressFromInterfaceInformation.Replace(":", string.Empty);
            macAddressFromInterfaceInformation = macAddressFromInterfaceInformation.Replace("-", string.Empty);
            return macAddressFromInterfaceInformation;
        }
    }
}
