/*
 * Tests whether the device's credentials carry admin rights by asking the ONVIF device service for
 * the user list.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;
using Telvonex.Onvif.Devices;

namespace AcsCtt.Core.InformationCollection.Private
{
    public class CredentialsService : ICredentialsService
    {
        private readonly IOnvifDeviceService onvifDeviceService;

        public CredentialsService(IOnvifDeviceService onvifDeviceService)
        {
            this.onvifDeviceService = onvifDeviceService;
        }

        public async Task<bool> IsAdminCredentialsAsync(OnvifDevice device, CancellationToken ct)
        {
            try
            {
                // The returned users are discarded. Success alone means admin, an
                // UnauthorizedException means not admin, and any other exception reaches the
                // caller.
                await onvifDeviceService.GetUsersAsync(device, ct);
            }
            catch (UnauthorizedException)
            {
                return false;
            }
            return true;
        }
    }
}
