/*
 * Writes a report for a device to the given file path; it is generated before the tests run.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif;

namespace AcsCtt.Core.Logging
{
    internal interface IDeviceReportService
    {
        Task GenerateAsync(OnvifDevice device, string deviceReportFilePath, CancellationToken ct);
    }
}
