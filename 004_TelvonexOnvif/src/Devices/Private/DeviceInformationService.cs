/*
 * Queries a device's ONVIF device service for its capabilities and turns them into
 * ServiceInformation. GetDeviceServiceInformationAsync awaits GetAllCapabilitiesAsync, then hands
 * the result to CapabilitiesConverter. The request asks for the All category and runs through the
 * injected IOnvifService, addressed at the device's base URL joined with a fixed relative path,
 * using the device's credential and the caller's cancellation token.
 */
using Telvonex.Onvif.Api.DeviceServices;
using Telvonex.Onvif.Common.ServiceCommunication;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Onvif.Devices.Private
{
    internal class DeviceInformationService : IDeviceInformationService
    {
        #region Fields

        /// <summary>
        /// The leading slash makes this path replace any path on the base URL when combined,
        /// keeping only its scheme, host and port.
        /// </summary>
        private static readonly Uri RelativeDeviceServiceUrl = new Uri("/onvif/device_service", UriKind.Relative);
        private readonly IOnvifService<Api.DeviceServices.Device> onvifDeviceService;

        #endregion

        #region Construction

        public DeviceInformationService(IOnvifService<Api.DeviceServices.Device> onvifDeviceService)
        {
            this.onvifDeviceService = onvifDeviceService;
        }

        #endregion

        public async Task<ServiceInformation> GetDeviceServiceInformationAsync(OnvifDevice device, CancellationToken ct)
        {
            var capabilities = await GetAllCapabilitiesAsync(device, ct);

            return CapabilitiesConverter.ToServiceInformation(capabilities);
        }

        public async Task<Api.Capabilities> GetAllCapabilitiesAsync(OnvifDevice device, CancellationToken ct)
        {
            var request = new GetCapabilitiesRequest(new[] { Api.CapabilityCategory.All });

            // The log line sits inside the delegate, so it is written each time the service
            // invokes it.
            var response = await onvifDeviceService.CallAsync(service =>
                                                              {
                                                                  Telvonex.Core.Logging.Log.Debug("GetCapabilities {0}", device);
                                                                  return service.GetCapabilities(request);

                                                              },
                                                              new Uri(device.BaseUrl, RelativeDeviceServiceUrl), device.Credential, ct);

            return response.Capabilities;
        }
    }
}
