using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace Server.Services.ServerReport
{
    /// <summary>
    /// Builds a text report of what a device tells about itself over ONVIF.
    /// </summary>
    public interface IOnvifDeviceReportService
    {
        /// <summary>
        /// Throws DeviceServerReportException when the device cannot be asked at all (not
        /// reachable, credentials refused); a question the device does not answer is noted in the
        /// report instead.
        /// </summary>
        Task<string> GenerateDeviceReportAsync(OnvifDevice device, CancellationToken ct);
    }
}
