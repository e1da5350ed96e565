namespace AcsCompatibilityTestTool.Wizard
{
    using System.Threading.Tasks;
    using System.Threading;
    using System;

    /// <summary>
    /// Interface for handling test execution management
    /// </summary>
    public interface ICttService
    {
        /// <summary>
        /// Event if a test is completed
        /// </summary>
        event EventHandler<EventArgs> TestCompleted;

        /// <summary>
        /// User and password default to empty strings for devices that do not need a login. The
        /// token lets the wizard stop a running test.
        /// </summary>
        Task StartTestAsync(
            string address,
            string outputPath,
            CancellationToken token,
            string user = "",
            string password = "");
    }
}
