/*
 * Fetches, for an OnvifDevice and cancellably, the device service information and the device's
 * full capabilities, each as a task.
 */
namespace Telvonex.Onvif.Devices.Private
{
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Onvif.Api;

    internal interface IDeviceInformationService
    {
        Task<ServiceInformation> GetDeviceServiceInformationAsync(OnvifDevice device, CancellationToken ct);

        Task<Capabilities> GetAllCapabilitiesAsync(OnvifDevice device, CancellationToken ct);
    }
}
