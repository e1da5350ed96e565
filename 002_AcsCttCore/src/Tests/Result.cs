/*
 * The outcome of a test: not applicable, failed or passed.
 */
namespace AcsCtt.Core.Tests
{
    public enum Result
    {
        NotApplicable,
        Failed,
        Passed
    }
}
