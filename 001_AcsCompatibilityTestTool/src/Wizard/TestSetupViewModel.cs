/*
 * Collects the device address, credentials and result zip path that later pages use. At
 * construction the path defaults to a fixed file name in the user's Personal folder and gets a
 * not-empty validator; on navigation the values come from the wizard state, and an empty path
 * falls back to the same file name in CommonDocuments. Browse picks a folder and always uses the
 * fixed file name. AppendToWizardData writes the fields back, adds .zip if needed, refuses an
 * empty path or address with a warning, and deletes any existing file at that path. Deleting it
 * means a file left from an earlier run cannot be opened by the results page's retry loop in place
 * of the new one.
 */
namespace AcsCompatibilityTestTool.Wizard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Telvonex.Core.Logging;
    using Telvonex.UI.Mvvm;

using AcsCompatibilityTestTool.Properties;
using AcsCompatibilityTestTool.Wizard.ValidationRules;

using Telvonex.UI.Mvvm.Validation;

    /// <summary>
    /// View model for the test setup page
    /// </summary>
    public class TestSetupViewModel : CttWizardPageViewModelBase<CttWizardState>
    {
        /// <summary>
        /// File name used for both default paths and for any folder chosen in Browse.
        /// </summary>
        private const string DefaultOutputFileName = "CompatibilityResult.zip";

        /// <summary>
        /// Initializes a new instance of the <see cref="TestSetupViewModel"/> class.
        /// </summary>
        public TestSetupViewModel()
        {
            BrowseCommand = new RelayCommand(Browse);
            // Shows the given message while OutputPath is null or empty; AppendToWizardData also
            // checks the path itself.
            this.RegisterValidators(() => OutputPath, new NotEmptyOrNullStringValidationRule(Resources.Enter_a_valid_output_file_path));
            // Used until ApplyWizardDataToPageAsync overwrites it with the value from the wizard
            // state.
            OutputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefaultOutputFileName);
        }

        private void Browse()
        {
            // The dialog starts at OutputPath, which is a file path rather than a folder.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = OutputPath })
            {
                if(dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A custom file name typed earlier is replaced by the default name whenever a
                    // folder is chosen.
                    OutputPath = Path.Combine(dialog.SelectedPath, DefaultOutputFileName);
                }
            }
        }

        /// <summary>
        /// Gets the command used to start browsing
        /// </summary>
        public ICommand BrowseCommand { get; private set; }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override string Title
        {
            get { return Resources.Title_Test_Setup; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool CanNavigateToNext
        {
            get { return true; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool CanStartTest
        {
            get { return true; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool ShowCancelButton
        {
            get { return true; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override string WarningText
        {
            // An auto-property stores the value directly instead of using Get/Set; it is
            // overridden because the base getter always returns an empty string.
            get;
            protected set;
        }

        /// <inheritdoc />
        public override bool ShowWarningText
        {
            get;
            set;
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in BaseClass")]
        public override Task<bool> ApplyWizardDataToPageAsync(CttWizardState inputWizardState)
        {
            // Overwrites the values set in the constructor, including the Personal-folder default
            // path.
            Address = inputWizardState.DeviceAdress;
            User = inputWizardState.User;
            Password = inputWizardState.Password;
            OutputPath = inputWizardState.TestResultPath;

            // An empty path falls back to the default file name in the shared documents folder.
            if (string.IsNullOrEmpty(OutputPath))
            {
                // This fallback uses CommonDocuments, not the Personal folder that the constructor
                // uses.
                OutputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), DefaultOutputFileName);
            }

            return Task.FromResult(true);
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in BaseClass")]
        public override bool AppendToWizardData(CttWizardState outputWizardState)
        {
            outputWizardState.DeviceAdress = Address;
            outputWizardState.User = User;
            outputWizardState.Password = Password;

            // Changes the property itself, e.g. C:\r\out becomes C:\r\out.zip, while a.ZIP is left
            // as it is because the check ignores case.
            if (!string.IsNullOrEmpty(OutputPath) && !OutputPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                OutputPath += ".zip";
            }

            // The state gets the path even when the check below fails and false is returned.
            outputWizardState.TestResultPath = OutputPath;

            // User and Password are not checked; only the path and the address must be non-empty.
            if (string.IsNullOrEmpty(OutputPath) || string.IsNullOrEmpty(Address))
            {
                WarningText = Resources.All_mandatory_fields_are_not_filled_in;
                ShowWarningText = true;
                return false;
            }

            // Runs only after the check passes, so an invalid form deletes nothing.
            DeleteOldResultFile(OutputPath);

            return true;
        }

        /// <summary>
        /// Delete a file in the system.
        /// </summary>
        /// <param name="filePath">The path to the file to be deleted</param>
        public void DeleteOldResultFile(string filePath)
        {
            // A missing file is skipped; IO and access errors are logged and ignored, and any
            // other exception propagates.
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (IOException e)
            {
                Log.Warn("Old result file could not be deleted. {0}", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn("Old result file could not be deleted. {0}", e);
            }
        }

        /// <summary>
        /// Gets or sets the address to the device tested
        /// </summary>
        public string Address
        {
            get
            {
                return Get<string>();
            }

            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the user used to login to the device tested
        /// </summary>
        public string User
        {
            get
            {
                return Get<string>();
            }

            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the password for the user used to login to the device tested
        /// </summary>
        public string Password
        {
            get
            {
                return Get<string>();
            }

            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the output path
        /// </summary>
        public string OutputPath
        {
            get
            {
                return Get<string>();
            }

            set
            {
                Set(value);
            }
        }
    }
}
