/*
 * Fetches a text report about an ONVIF device and saves it to the given file, creating or
 * overwriting it. A DeviceServerReportException from report generation is logged as a warning,
 * with details at debug level, so a failed report does not fail the run. Any other exception
 * reaches the caller, including cancellation or an error writing the file.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Server.Services.ServerReport;
using Telvonex.Core.Logging;
using Telvonex.Onvif;

namespace AcsCtt.Core.Logging.Private
{
    internal class DeviceReportService : IDeviceReportService
    {
        private readonly IOnvifDeviceReportService onvifDeviceReportService;

        public DeviceReportService(IOnvifDeviceReportService onvifDeviceReportService)
        {
            this.onvifDeviceReportService = onvifDeviceReportService;
        }

        public async Task GenerateAsync(OnvifDevice device, string deviceReportFilePath, CancellationToken ct)
        {
            try
            {
                string deviceReportString = await onvifDeviceReportService.GenerateDeviceReportAsync(device, ct);

                using (StreamWriter writer = File.CreateText(deviceReportFilePath))
                {
                    await writer.WriteAsync(deviceReportString);
                }    
            }
            catch (DeviceServerReportException exception)
            {
                Log.Warn(exception.Message);
                Log.Debug(exception);
            }
        }
    }
}
