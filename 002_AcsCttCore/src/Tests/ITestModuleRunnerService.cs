/*
 * Runs the device test modules with the given test parameters and returns their results as a
 * read-only list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.DeviceTester;

namespace AcsCtt.Core.Tests
{
    internal interface ITestModuleRunnerService
    {
        Task<IReadOnlyList<TestModuleResult>> RunTestsAsync(TestParameters parameters, CancellationToken ct);
    }
}
