/*
 * Runs the device test when the wizard arrives on this page and turns any failure into a warning
 * shown on the page. ApplyWizardDataToPageAsync sets IsExecuting, creates a fresh cancellation
 * source, keeps the incoming state and returns the task from RunTestsAsync, whose bool reports
 * whether the service call completed. Cancel signals that source, so it has an effect only after
 * ApplyWizardDataToPageAsync has created it. AppendToWizardData copies four fields back from the
 * kept state, so the next page gets the same address, credentials and result path that this run
 * used.
 */
namespace AcsCompatibilityTestTool.Wizard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;

    using AcsCompatibilityTestTool.Properties;

    using AcsCtt.Core.DeviceTester;
    using AcsCtt.Core.Output;
    using Telvonex.Core.Logging;

    /// <summary>
    /// View model for Executing tests page. Responsible for starting the tests
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Shouldn't dispose cancellation token source.")]
    public class ExecutingTestsViewModel : CttWizardPageViewModelBase<CttWizardState>
    {
        /// <summary>
        /// Injected test runner; RunTestsAsync is its only caller.
        /// </summary>
        private readonly ICttService cttService;

        /// <summary>
        /// Set on each navigation to this page; AppendToWizardData reads it, so that call is valid
        /// only after ApplyWizardDataToPageAsync.
        /// </summary>
        private CttWizardState wizardState;

        /// <summary>
        /// Replaced on every navigation, so a Cancel from an earlier run does not leave the token
        /// of the next run already cancelled.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutingTestsViewModel" /> class.
        /// </summary>
        /// <param name="cttService">Service used to start a new test</param>
        public ExecutingTestsViewModel(ICttService cttService)
        {
            this.cttService = cttService;
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override string Title
        {
            get { return Resources.Title_Executing_Tests; }
        }

        /// <summary>
        /// The base getter always returns an empty string, so without this override the messages
        /// set in RunTestsAsync would never be read back.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "This is safe.")]
        public override string WarningText
        {
            get
            {
                return Get<string>();
            }

            protected set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Overridden for the same reason as WarningText: the base getter always returns false
        /// whatever was set.
        /// </summary>
        public override bool ShowWarningText
        {
            get
            {
                return Get<bool>();
            }

            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// True from the start of ApplyWizardDataToPageAsync; only the failure and cancel paths in
        /// RunTestsAsync set it back to false.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                return Get<bool>();
            }

            set
            {
                Set(value);
            }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool CanNavigateToFirst
        {
            // Leaving for the start page is allowed while the test runs; the button is labelled
            // with the cancel text from BackToStartButtonText.
            get { return true; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override string BackToStartButtonText
        {
            get { return Resources.BackToStartButtonText_Cancel; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validation is done in BaseClass")]
        public override Task<bool> ApplyWizardDataToPageAsync(CttWizardState inputWizardState)
        {
            // Set before the test starts, so the page shows the running state for the whole call.
            IsExecuting = true;

            cts = new CancellationTokenSource();

            wizardState = inputWizardState;

            // The task is handed straight to the wizard; its result is true only when
            // StartTestAsync finishes without throwing.
            return RunTestsAsync(inputWizardState);
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in BaseClass")]
        public override bool AppendToWizardData(CttWizardState outputWizardState)
        {
            // Only these four fields are passed on; anything else in the output state is left as
            // the caller set it.
            outputWizardState.DeviceAdress = wizardState.DeviceAdress;
            outputWizardState.User = wizardState.User;
            outputWizardState.Password = wizardState.Password;
            outputWizardState.TestResultPath = wizardState.TestResultPath;

            return true;
        }

        /// <summary>
        /// Interrupts ongoing test
        /// </summary>
        public void Cancel()
        {
            Log.Info("Test canceled.");
            // The token reaches StartTestAsync; if the service throws OperationCanceledException,
            // RunTestsAsync clears IsExecuting and returns false without showing a warning.
            cts.Cancel();
        }

        private async Task<bool> RunTestsAsync(CttWizardState inputWizardState)
        {
            try
            {
                // Arguments go in the service's order: address, result path, token, then user and
                // password.
                await this.cttService.StartTestAsync(inputWizardState.DeviceAdress, inputWizardState.TestResultPath, this.cts.Token, inputWizardState.User, inputWizardState.Password);
                return true;
            }
            catch (Exception e) when (e is OutputException || e is FilePathException || e is UnauthorizedFilePathException)
            {
                // All three file and output exception types share one warning message.
                Log.Info("Test execution failed. {0}", e);
                WarningText = Properties.Resources.UnauthorizedFilePathExceptionMessage;
                ShowWarningText = true;
                IsExecuting = false;
                return false;
            }
            catch (DeviceUnreachableException e)
            {
                Log.Info("Test execution failed. {0}", e);
                WarningText = Properties.Resources.DeviceUnreachableExceptionMessage;
                ShowWarningText = true;
                IsExecuting = false;
                return false;
            }
            catch (InvalidAdminCredentialsException e)
            {
                Log.Info("Test execution failed. {0}", e);
                WarningText = Properties.Resources.InvalidAdminCredentialExceptionMessage;
                ShowWarningText = true;
                IsExecuting = false;
                return false;
            }
            catch (NotProfileSCompliantException e)
            {
                Log.Info("Test execution failed. {0}", e);
                WarningText = Properties.Resources.ProfileSNonComplianceMessage;
                ShowWarningText = true;
                IsExecuting = false;
                return false;
            }
            catch (OperationCanceledException)
            {
                // A cancel the user started shows no warning text, unlike every other failure
                // path.
                Log.Error("Test execution was canceled");
                IsExecuting = false;
                return false;
            }
            catch (Exception e)
            {
                Log.Error("Test execution failed. {0}", e);
                // Fallback for any exception not matched above; it is a fixed literal rather than
                // a resource string.
                WarningText = "Something went wrong.";
                ShowWarningText = true;
                IsExecuting = false;
                return false;
            }
        }
    }
}
