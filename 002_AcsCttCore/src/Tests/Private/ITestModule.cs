/*
 * A single test module that runs against the test parameters and returns its own result.
 */
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.DeviceTester;

namespace AcsCtt.Core.Tests.Private
{
    internal interface ITestModule
    {
        Task<TestModuleResult> RunAsync(TestParameters parameters, CancellationToken ct);
    }
}
