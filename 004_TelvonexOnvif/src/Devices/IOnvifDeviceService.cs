namespace Telvonex.Onvif.Devices
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Onvif.Api;

    /// <summary>
    /// Exposes all device operations.
    /// </summary>
    public interface IOnvifDeviceService
    {
        /// <summary>
        /// Gets basic device information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns basic device information.
        /// </returns>
        Task<DeviceInformation> GetDeviceInformationAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Gets scopes of the device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a list of device scopes.
        /// </returns>
        Task<IReadOnlyList<string>> GetScopesAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Gets the relay outputs enabled in device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a list of relay output settings.
        /// </returns>
        Task<IReadOnlyList<RelayOutputSettings>> GetRelayOutputsAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Sets device relay settings.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="settings">Relay settings.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> tasks.
        /// </returns>
        Task SetRelayOutputSettingsAsync(OnvifDevice device, RelayOutputSettings settings, CancellationToken ct);

        /// <summary>
        /// Sets device relay port status.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="outputId">Relay Id.</param>
        /// <param name="state">Relay status.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> tasks.
        /// </returns>
        Task SetRelayOutputStateAsync(OnvifDevice device, RelayOutputId outputId, RelayLogicalState state, CancellationToken ct);

        /// <summary>
        /// Returns network default gateway.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<NetworkGateway> GetNetworkDefaultGatewayAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns device network interfaces information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<NetworkInterfaceInformation> GetNetworkInterfacesAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns device network protocols.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<NetworkProtocolsInformation> GetNetworkProtocolsAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Return device users.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<UsersInformation> GetUsersAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns device support information.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<SystemSupportInformation> GetSystemSupportInformationAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns device system log.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<SystemLogInformation> GetSystemLogAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns device capabilities.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<CapabilitiesInformation> GetCapabilitiesInformationAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Returns device service capabilities.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">The cancellation token.</param>
        Task<DeviceServiceCapabilities> GetServiceCapabilitiesAsync(OnvifDevice device, CancellationToken ct);
    }
}
