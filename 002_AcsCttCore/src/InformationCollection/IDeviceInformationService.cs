/*
 * Fetches a device's information, which is read before tests run and passed to the outputs.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace AcsCtt.Core.InformationCollection
{
    internal interface IDeviceInformationService
    {
        Task<DeviceInformation> GetAsync(OnvifDevice device, CancellationToken ct);
    }
}
