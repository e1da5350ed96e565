/*
 * Reports whether the credentials used for a device are admin credentials; a false answer stops
 * initialization.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace AcsCtt.Core.InformationCollection
{
    public interface ICredentialsService
    {
        Task<bool> IsAdminCredentialsAsync(OnvifDevice device, CancellationToken ct);
    }
}
