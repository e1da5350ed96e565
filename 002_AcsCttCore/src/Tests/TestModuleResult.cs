/*
 * Pairs a test group name with its per-test outcomes keyed by test name. The dictionary is stored
 * by reference, not copied.
 */
using System.Collections.Generic;

namespace AcsCtt.Core.Tests
{
    public class TestModuleResult
    {
        public TestModuleResult(string module, IReadOnlyDictionary<string, Result> tests)
        {
            Module = module;
            Tests = tests;
        }

        public string Module { get; }

        public IReadOnlyDictionary<string, Result> Tests { get; }
    }
}
