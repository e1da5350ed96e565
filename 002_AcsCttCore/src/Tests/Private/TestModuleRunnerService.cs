/*
 * Runs every injected test module in sequence with the same parameters and cancellation token,
 * collecting their results in module order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace AcsCtt.Core.Tests.Private
{
    internal class TestModuleRunnerService : ITestModuleRunnerService
    {
        private readonly IReadOnlyList<ITestModule> tests;

        public TestModuleRunnerService(IEnumerable<ITestModule> tests)
        {
            // ToList snapshots the injected sequence once, so each call iterates the same modules.
            this.tests = tests.ToList();
        }

        public async Task<IReadOnlyList<TestModuleResult>> RunTestsAsync(DeviceTester.TestParameters parameters, CancellationToken ct)
        {
            var testResults = new List<TestModuleResult>();

            foreach (var test in tests)
            {
                // Each module runs in its own logging context. An exception from a module ends the
                // loop, and no list is returned.
                await Log.Context(async () => { testResults.Add(await test.RunAsync(parameters, ct)); });
            }

            return testResults;
        }
    }
}
