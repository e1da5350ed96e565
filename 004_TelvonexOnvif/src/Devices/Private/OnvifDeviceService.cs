/*
 * Exposes device-management operations of an ONVIF device as async methods. Nearly every method
 * follows one pattern. It builds a delegate that logs and calls a single operation on the Device
 * client. It then resolves the device-service URL through IOnvifUrlService. Finally, it passes the
 * delegate, URL, credential and token to IOnvifService.CallAsync and awaits the reply. Replies are
 * then either mapped to domain types or serialized to indented JSON strings for the informational
 * calls. Capabilities are the exception: they come straight from IDeviceInformationService without
 * this pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif.Api;
using Telvonex.Onvif.Api.DeviceServices;
using JetBrains.Annotations;
using Telvonex.Onvif.Common.ServiceCommunication;
using Telvonex.Core.Logging;
using Newtonsoft.Json;

namespace Telvonex.Onvif.Devices.Private
{
    internal class OnvifDeviceService : IOnvifDeviceService
    {
        /// <summary>
        /// Receives each operation as a delegate, together with the target URL, credential and
        /// cancellation token.
        /// </summary>
        private readonly IOnvifService<Device> onvif;
        private readonly IOnvifUrlService onvifUrlService;
        private readonly IDeviceInformationService deviceInformationService;

        public OnvifDeviceService([NotNull] IOnvifService<Device> onvif, [NotNull] IOnvifUrlService onvifUrlService, [NotNull] IDeviceInformationService deviceInformationService)
        {
            this.onvif = onvif;
            this.onvifUrlService = onvifUrlService;
            this.deviceInformationService = deviceInformationService;
        }

        /// <summary>
        /// The device returns the manufacturer as its return value and the other four fields as out
        /// parameters. The lambda captures the locals above, which hold values only after CallAsync
        /// has run the delegate; the await guarantees that before they are read below.
        /// </summary>
        public async Task<DeviceInformation> GetDeviceInformationAsync(OnvifDevice device, CancellationToken ct)
        {
            string model = null;
            string firmwareVersion = null;
            string serialNumber = null;
            string hardwareId = null;

            // Logging sits inside the delegate, so it happens whenever CallAsync invokes the
            // delegate rather than when the delegate is created.
            Func<Device, string> onvifFunc = service =>
            {
                Log.Debug("GetDeviceInformation {0}", device);
                return service.GetDeviceInformation(out model, out firmwareVersion, out serialNumber, out hardwareId);
            };

            // The URL is resolved before the call. The first request for a device triggers a
            // capabilities query through the URL service; later requests use its cache.
            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            string manufacturer = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);

            return new DeviceInformation(manufacturer, model, firmwareVersion, serialNumber, hardwareId);
        }

        public async Task<IReadOnlyList<string>> GetScopesAsync([NotNull] OnvifDevice device, CancellationToken ct)
        {
            Func<Device, GetScopesResponse> onvifFunc = service =>
            {
                Log.Debug("GetScopes {0}", device);
                return service.GetScopes(new GetScopesRequest());
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            GetScopesResponse response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);

            // Flattens the reply to the scope strings, keeping device order.
            return response.Scopes.Select(scope => scope.ScopeItem).ToList();
        }

        public async Task<IReadOnlyList<RelayOutputSettings>> GetRelayOutputsAsync([NotNull] OnvifDevice device, CancellationToken ct)
        {
            Func<Device, GetRelayOutputsResponse> onvifFunc = service =>
            {

                Log.Debug("GetRelayOutputsAsync {0}", device);
                return service.GetRelayOutputs(new GetRelayOutputsRequest());
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            GetRelayOutputsResponse response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);

            return Converter.ToRelayOutputSettingsList(response);
        }

        public async Task SetRelayOutputSettingsAsync([NotNull] OnvifDevice device, [NotNull] RelayOutputSettings settings, CancellationToken ct)
        {
            Action<Device> onvifFunc = service =>
            {
                Log.Debug("SetRelayOutputSettingsAsync {0}", device);
                // The relay is addressed by the token inside settings.Id, while the whole settings
                // object is converted to the API form.
                service.SetRelayOutputSettings(settings.Id.Token, Converter.ToApiRelayOutputSettings(settings));
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            // This uses the overload that takes an Action, so the task completes without a value
            // once the device accepts the change.
            await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
        }

        public async Task SetRelayOutputStateAsync([NotNull] OnvifDevice device, [NotNull] RelayOutputId outputId, RelayLogicalState state, CancellationToken ct)
        {
            Action<Device> onvifFunc = service =>
            {
                Log.Debug("SetRelayOutputStateAsync {0}", device);
                service.SetRelayOutputState(outputId.Token, Converter.ToApiLogicalState(state));
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
        }

        public async Task<NetworkGateway> GetNetworkDefaultGatewayAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Device, NetworkGateway> onvifFunc = service =>
            {
                Log.Debug("GetNetworkDefaultGateway {0}", device);
                return service.GetNetworkDefaultGateway();
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            // The gateway is returned in its API form without any mapping.
            return await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
        }

        public async Task<NetworkInterfaceInformation> GetNetworkInterfacesAsync(OnvifDevice device, CancellationToken ct)
        {
            // The request object is created once, outside the delegate, and reused for every
            // invocation of the delegate.
            var networkInterfacesRequest = new GetNetworkInterfacesRequest();
            Func<Device, GetNetworkInterfacesResponse> onvifFunc = service =>
            {
                Log.Debug("GetNetworkInterfaces {0}", device);
                return service.GetNetworkInterfaces(networkInterfacesRequest);
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            GetNetworkInterfacesResponse response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);

            // The interface list from the reply is wrapped as-is, not converted field by field.
            return new NetworkInterfaceInformation(response.NetworkInterfaces);
        }

        public async Task<NetworkProtocolsInformation> GetNetworkProtocolsAsync(OnvifDevice device, CancellationToken ct)
        {
            var networkProtocolsRequest = new GetNetworkProtocolsRequest();
            Func<Device, GetNetworkProtocolsResponse> onvifFunc = service =>
            {
                Log.Debug("GetNetworkProtocols {0}", device);
                return service.GetNetworkProtocols(networkProtocolsRequest);
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            GetNetworkProtocolsResponse response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
            // Protocols are returned as indented JSON text rather than typed values; the users,
            // support-information and system-log calls below do the same.
            string json = JsonConvert.SerializeObject(response.NetworkProtocols, Formatting.Indented);

            return new NetworkProtocolsInformation(json);
        }

        public async Task<UsersInformation> GetUsersAsync(OnvifDevice device, CancellationToken ct)
        {
            var usersRequest = new GetUsersRequest();
            Func<Device, GetUsersResponse> onvifFunc = service =>
            {
                Log.Debug("GetUsers {0}", device);
                return service.GetUsers(usersRequest);
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            GetUsersResponse response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
            string json = JsonConvert.SerializeObject(response.User, Formatting.Indented);

            return new UsersInformation(json);
        }

        public async Task<SystemSupportInformation> GetSystemSupportInformationAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Device, SupportInformation> onvifFunc = service =>
            {
                Log.Debug("GetSystemSupportInformation {0}", device);
                return service.GetSystemSupportInformation();
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            SupportInformation response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
            string json = JsonConvert.SerializeObject(response, Formatting.Indented);

            return new SystemSupportInformation(json);
        }

        public async Task<SystemLogInformation> GetSystemLogAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Device, SystemLog> onvifFunc = service =>
            {
                Log.Debug("GetSystemLog {0}", device);
                // Only the System log type is requested.
                return service.GetSystemLog(SystemLogType.System);
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            SystemLog response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);
            string json = JsonConvert.SerializeObject(response, Formatting.Indented);

            return new SystemLogInformation(json);
        }

        public async Task<CapabilitiesInformation> GetCapabilitiesInformationAsync(OnvifDevice device, CancellationToken ct)
        {
            // This skips the URL lookup and the CallAsync wrapper, relying on the device
            // information service to fetch all capabilities itself.
            Capabilities response = await deviceInformationService.GetAllCapabilitiesAsync(device, ct);
            string json = JsonConvert.SerializeObject(response, Formatting.Indented);

            return new CapabilitiesInformation(json);
        }

        public async Task<DeviceServiceCapabilities> GetServiceCapabilitiesAsync(OnvifDevice device, CancellationToken ct)
        {
            Func<Device, Api.DeviceServiceCapabilities> onvifFunc = service =>
            {
                Log.Debug("GetServiceCapabilities {0}", device);
                return service.GetServiceCapabilities();
            };

            Uri serviceUrl = await GetServiceUrlAsync(device, ct);
            Api.DeviceServiceCapabilities response = await onvif.CallAsync(onvifFunc, serviceUrl, device.Credential, ct);

            // Only the HttpDigest flag is taken from Security, so a reply without it is rejected
            // here with an OnvifException rather than failing on a null dereference.
            if (response.Security == null)
            {
                throw new OnvifException("Invalid capabilities response received.");
            }

            return new DeviceServiceCapabilities(new SecurityCapabilities(response.Security.HttpDigest));
        }
        /// <summary>
        /// Every operation in this class targets the Device service URL.
        /// </summary>
        private Task<Uri> GetServiceUrlAsync(OnvifDevice device, CancellationToken ct)
        {
            return onvifUrlService.GetServiceUrlAsync(device, ServiceType.Device, ct);
        }
    }
}
