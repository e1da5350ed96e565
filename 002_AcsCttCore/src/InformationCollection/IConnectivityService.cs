/*
 * Asks whether an ONVIF device can be reached; initialization fails when the answer is false.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace AcsCtt.Core.InformationCollection
{
    public interface IConnectivityService
    {
        Task<bool> IsDeviceReachable(OnvifDevice device, CancellationToken ct);
    }
}
