/*
 * Entry point for a compatibility test: initialize with parameters to get report information, run
 * the tests with it, and find the log directory.
 */
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Output;

namespace AcsCtt.Core.DeviceTester
{
    public interface ICompatibilityTesterService
    {
        string GetLogDirectoryPath();
        Task<ReportInformation> InitializeAsync(CompatibilityTesterParameters parameters, CancellationToken ct);
        Task RunTestsAsync(ReportInformation reportInformation, CancellationToken ct);
    }
}
