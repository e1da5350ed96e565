/*
 * Captures a device's network packets into the run's locations; CompatibilityTesterService stops
 * the capture by cancelling the token.
 */
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Location;
using Telvonex.Onvif;

namespace AcsCtt.Core.Logging
{
    internal interface INetworkLoggerService
    {
        Task LogNetworkPacketsAsync(OnvifDevice device, Locations locations, CancellationToken ct);
    }
}
