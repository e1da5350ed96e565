namespace AcsCompatibilityTestTool.Wizard
{
    /// <summary>
    /// Corresponds to behavior AcsOnvif.Tests.TestStep
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// NotApplicable comes first, so it is the default value of an uninitialised Result.
        /// </summary>
        NotApplicable,
        Failed,
        Passed
    };

    /// <summary>
    /// Corresponds to behavior AcsOnvif.Tests.TestStep
    /// </summary>
    public class TestStep
    {
        /// <summary>
        /// Immutable record of one step's outcome.
        /// </summary>
        public TestStep(string stepName, Result result)
        {
            StepName = stepName;
            Result = result;
        }

        public string StepName { get; }

        public Result Result { get; }
    }
}
