/*
 * A result sink that receives the run's locations, report information, device information and
 * module results; every registered output is called in turn after the tests.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.InformationCollection;
using AcsCtt.Core.Location;
using AcsCtt.Core.Tests;

namespace AcsCtt.Core.Output
{
    public interface IOutput
    {
        Task ExecuteAsync(Locations locations, ReportInformation reportInformation, DeviceInformation deviceInformation, IReadOnlyList<TestModuleResult> testModuleResults, CancellationToken ct);
    }
}
