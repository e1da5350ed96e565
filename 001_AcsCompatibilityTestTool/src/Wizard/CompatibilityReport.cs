/*
 * Holds the device information entries and the test results that
 * CompatibilityTestResultParser.Parse reads from one report document.
 */
using System.Collections.Generic;

namespace AcsCompatibilityTestTool.Wizard
{
    internal class CompatibilityReport
    {
        /// <summary>
        /// Both lists are stored as passed, with no copy or null check.
        /// </summary>
        public CompatibilityReport(IReadOnlyList<DeviceInformation> deviceInformation, IReadOnlyList<TestResult> testResults)
        {
            DeviceInformation = deviceInformation;
            TestResults = testResults;
        }

        public IReadOnlyList<DeviceInformation> DeviceInformation { get; }

        public IReadOnlyList<TestResult> TestResults { get; }
    }
}
