/*
 * Shows the outcome of a test run by reading the result zip that the earlier pages named in the
 * wizard state. TestResult holds one module, test and outcome row. On navigation the view model
 * clears every displayed value, opens the zip (trying again every 500 ms for a bounded number of
 * attempts), reads its first .xml entry, parses it into a report, copies the device fields matched
 * by name and the result rows, then builds the summary text. PlayVideo extracts the .asf entries
 * from the same zip into a sibling folder and starts an external player. That folder is deleted
 * when the page hands data on, or when the application exits.
 */
namespace AcsCompatibilityTestTool.Wizard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml.Linq;
    using AcsCompatibilityTestTool.Player;
    using AcsCompatibilityTestTool.Properties;
    using Telvonex.Core.Logging;
    using Telvonex.UI.Mvvm;

    /// <summary>
    /// Container for a test result
    /// </summary>
    public class TestResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestResult" /> class.
        /// </summary>
        /// <param name="moduleName">Name of the module</param>
        /// <param name="testName">Name of the test</param>
        /// <param name="result">Pass/Fail result</param>
        public TestResult(string moduleName, string testName, Result result)
        {
            ModuleName = moduleName;
            TestName = testName;
            Result = result;
        }

        /// <summary>
        /// Name of the test module
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Name of the test
        /// </summary>
        public string TestName { get; set; }

        /// <summary>
        /// Result. Either pass or fail
        /// </summary>
        public Result Result { get; set; }
    }

    /// <summary>
    /// View model for the test results page
    /// </summary>
    public class TestResultsViewModel : CttWizardPageViewModelBase<CttWizardState>
    {
        /// <summary>
        /// GetXml tries once and then up to this many more times, so a missing file costs six open
        /// attempts and five 500 ms waits, about 2.5 s, before the page gives up.
        /// </summary>
        private const int MaxNumberOfAllowedRetries = 5;

        /// <summary>
        /// These five constants are compared with DeviceInformation.FieldName; Manufacturer, Model
        /// and SerialNumber also use them as the keys under which their values are stored.
        /// </summary>
        private const string ManufacturerString = "Manufacturer";

        private const string ModelString = "Model";

        private const string FirmwareVersionString = "FirmwareVersion";

        private const string VideoSourceCountString = "VideoSourceCount";

        private const string SerialNumberString = "SerialNumber";

        private readonly IVideoPlayer videoPlayer;

        /// <summary>
        /// Stays null until PlayVideo first runs; the cleanup in AppendToWizardData and OnExit
        /// checks this so that it deletes nothing when no video was extracted.
        /// </summary>
        private string videoFolderPath;

        /// <summary>
        /// Counts failed opens in GetXml; reset on each navigation so every visit gets the full
        /// retry budget.
        /// </summary>
        private int retryCounter;

        /// <summary>
        /// Kept from ApplyWizardDataToPageAsync; GetXml, PlayVideo and AppendToWizardData all read
        /// its TestResultPath.
        /// </summary>
        private CttWizardState wizardState;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestResultsViewModel" /> class.
        /// </summary>
        public TestResultsViewModel(IVideoPlayer videoPlayer)
        {
            this.videoPlayer = videoPlayer;
            // Application.Current is null when no WPF Application object exists; in that case no
            // exit hook is added and extracted videos are left on disk at exit.
            if(Application.Current != null)
            {
                // Deletes the extracted video folder at exit if the user never moves on from this
                // page.
                Application.Current.Exit += this.OnExit;
            }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override string Title
        {
            get { return Resources.Title_Test_Results; }
        }

        /// <summary>
        /// The base getter always returns an empty string, so this override is needed for the
        /// warnings set here to be read back.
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
        /// Overridden so the value set is read back; the base getter always returns false.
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
        /// Gets a string containing a short summary of the test
        /// </summary>
        public string SummaryText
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
        /// Gets a string containing a short explanation of the summary
        /// </summary>
        public string ExplanationText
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
        /// Gets or sets the device under test's manufacturer
        /// </summary>
        public string Manufacturer
        {
            get
            {
                // Stored under the same constant that ApplyWizardDataToPageAsync matches the
                // report field against.
                return Get<string>(ManufacturerString);
            }

            private set
            {
                Set(value, ManufacturerString);
            }
        }

        /// <summary>
        /// Gets or sets the device under test's model
        /// </summary>
        public string Model
        {
            get
            {
                return Get<string>(ModelString);
            }

            private set
            {
                Set(value, ModelString);
            }
        }

        /// <summary>
        /// Gets or sets the device under test's firmware version
        /// </summary>
        public string Firmware
        {
            get
            {
                return Get<string>();
            }

            private set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets number of video sources the device under test supports
        /// </summary>
        public string VideoSources
        {
            get
            {
                return Get<string>();
            }

            private set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the device under test's serial number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return Get<string>(SerialNumberString);
            }

            private set
            {
                Set(value, SerialNumberString);
            }
        }

        /// <summary>
        /// Gets or sets the output path for the result
        /// </summary>
        public string ResultOutputPath
        {
            get
            {
                return Get<string>();
            }

            private set
            {
                Set(value);
            }
        }

        /// <summary>
        /// List of all test results. Pass/Fail per test
        /// </summary>
        public IList<TestResult> TestResults
        {
            get
            {
                // Replaced, not changed in place: ApplyWizardDataToPageAsync first assigns an
                // empty list and then a copy of the parsed rows.
                return Get<IList<TestResult>>();
            }

            private set
            {
                Set(value);
            }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool CanNavigateToNext
        {
            get { return true; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool CanNavigateToFirst
        {
            get { return true; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Use built in property.")]
        public override bool CanPlayVideo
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
        public override string BackToStartButtonText
        {
            get { return Resources.BackToStartButtonText_New_Test; }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in BaseClass")]
        public override async Task<bool> ApplyWizardDataToPageAsync(CttWizardState inputWizardState)
        {
            // Reset all warning text when navigating to page
            WarningText = string.Empty;

            // Cleared before the awaited load, so the page never shows an earlier run's values
            // while loading, and they stay empty if the load fails.
            Manufacturer = string.Empty;
            Model = string.Empty;
            Firmware = string.Empty;
            VideoSources = string.Empty;
            SerialNumber = string.Empty;
            ResultOutputPath = string.Empty;
            SummaryText = string.Empty;
            ExplanationText = string.Empty;
            TestResults = new List<TestResult>();

            retryCounter = 0;

            wizardState = inputWizardState;

            // Null means the zip could not be opened within the retry limit; GetXml has already
            // set and shown the warning.
            string xmlString = await GetXml();

            if (xmlString == null)
            {
                return false;
            }

            XDocument xDocument = XDocument.Parse(xmlString);

            CompatibilityTestResultParser resultParser = new CompatibilityTestResultParser();
            CompatibilityReport compatibilityReport = resultParser.Parse(xDocument);

            // Fields with other names are ignored; if a name appears twice, the later value wins.
            foreach (var deviceInformation in compatibilityReport.DeviceInformation)
            {
                switch (deviceInformation.FieldName)
                {
                    case ManufacturerString:
                        Manufacturer = deviceInformation.Value;
                        break;
                    case ModelString:
                        Model = deviceInformation.Value;
                        break;
                    case FirmwareVersionString:
                        Firmware = deviceInformation.Value;
                        break;
                    case VideoSourceCountString:
                        VideoSources = deviceInformation.Value;
                        break;
                    case SerialNumberString:
                        SerialNumber = deviceInformation.Value;
                        break;
                }
            }

            ResultOutputPath = wizardState.TestResultPath;

            // ToList copies the parsed rows into a new list, so the bound collection does not
            // depend on the report object.
            TestResults = compatibilityReport.TestResults.ToList();

            // Must run after TestResults is assigned, because the summary is computed from it.
            SetSummaryText();

            return true;
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in BaseClass")]
        public override bool AppendToWizardData(CttWizardState outputWizardState)
        {
            // Passes the same four fields on unchanged, so a new test can start with the previous
            // settings.
            outputWizardState.DeviceAdress = wizardState.DeviceAdress;
            outputWizardState.User = wizardState.User;
            outputWizardState.Password = wizardState.Password;
            outputWizardState.TestResultPath = wizardState.TestResultPath;

            // videoFolderPath is set only after PlayVideo has run, so nothing is deleted if no video
            // was extracted.
            if (videoFolderPath != null)
            {
                // Removes the whole extracted folder, not only its files; see
                // DeleteFilesInDirectory.
                DeleteFilesInDirectory(videoFolderPath);
            }

            return true;
        }

        /// <summary>
        /// Delete the files of the folder specified from the system.
        /// </summary>
        /// <param name="folderPath">The path to the folder to be deleted</param>
        /// <returns>Always returns true, also when the files could not be deleted</returns>
        public bool DeleteFilesInDirectory(string folderPath)
        { 
            // Deletes the directory itself recursively. A missing folder throws
            // DirectoryNotFoundException, which is an IOException, so it is logged and still
            // reported as true.
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                // Only the directory's own read-only flag is cleared; the files inside keep their
                // attributes.
                directoryInfo.Attributes = directoryInfo.Attributes & ~FileAttributes.ReadOnly;
                directoryInfo.Delete(true);
                return true;
            }
            catch (IOException e)
            {
                Log.Warn("Files could not be deleted. {0}", e);
                return true;
            }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Do not want to crash the UI if something happens.")]
        public override bool PlayVideo()
        {
            Log.Info("ControlEvent - PlayVideo");
            // Try to find video files
            string wizardResultPathZip = wizardState.TestResultPath;
            // Cuts the path at the last .zip, in any letter case, and appends the suffix, e.g.
            // C:\out\Result.zip becomes C:\out\ResultVideoFiles; TestSetupViewModel adds .zip to
            // paths that lack it.
            videoFolderPath = wizardResultPathZip.Substring(0, wizardResultPathZip.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase)) + "VideoFiles";
            // ExtractToFile needs the target folder to exist; CreateDirectory does nothing if it
            // already does.
            Directory.CreateDirectory(videoFolderPath);

            bool hasVideoFiles = false;
            try
            {
                // Any error while opening or extracting ends in the video-not-found warning
                // instead of an exception reaching the UI.
                using (ZipArchive archive = ZipFile.OpenRead(wizardResultPathZip))
                {
                    foreach (ZipArchiveEntry zipArchiveEntry in archive.Entries)
                    {
                        // The check is on FullName, so entries in subfolders match, but each is
                        // extracted under its bare Name with overwrite on; a\cam.asf and b\cam.asf
                        // end up as one file.
                        if (zipArchiveEntry.FullName.EndsWith(".asf", StringComparison.OrdinalIgnoreCase))
                        {
                            zipArchiveEntry.ExtractToFile(Path.Combine(videoFolderPath, zipArchiveEntry.Name), true);
                            hasVideoFiles = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Error when trying to play video. {0}", e);
                SetVideoNotFoundWarningText();
                return false;
            }

            // The zip opened but held no .asf entry.
            if (!hasVideoFiles)
            {
                Log.Info("Trying to play video failed since no video files.");
                SetVideoNotFoundWarningText();
                return false;
            }

            // Try to find Video player
            string videoPlayerPath = "TelvonexFilePlayer.exe";

            // A relative name, so File.Exists looks for the player in the process's current
            // working directory.
            if (!File.Exists(videoPlayerPath))
            {
                Log.Info("Trying to play video failed since {0} not found.", videoPlayerPath);
                SetVideoPlayerNotFoundWarningText();
                return false;
            }

            // Play the video
            this.videoPlayer.PlayOutputFiles(videoPlayerPath, this.videoFolderPath);
            return true;
        }

        private void SetSummaryText()
        {
            // Only Failed and Passed are counted. For example, 3 passed and 0 failed gives the
            // compatible summary; 3 passed and 2 failed gives not-fully-compatible with the count
            // 2; no passes, including an empty list, gives not-compatible with the failing count,
            // which may be 0.
            int numberOfFailing = TestResults.Count(test => test.Result == Result.Failed);
            bool hasAnyPass = TestResults.Any(test => test.Result == Result.Passed);

            if (hasAnyPass)
            {
                SummaryText = numberOfFailing > 0
                                  ? Resources.Device_is_not_fully_compatible_with_Telvonex_Camera_Station
                                  : Resources.Device_is_compatible_with_Telvonex_Camera_Station;

                // The failing-count text and the video instruction are joined by a newline into
                // one format string before the count is inserted.
                ExplanationText = numberOfFailing > 0
                                      ? string.Format(CultureInfo.InvariantCulture, Resources.Number_of_failing_tests + "\n" + Resources.Validate_the_result_by_looking_at_the_video_s, numberOfFailing)
                                      : Resources.Validate_the_result_by_looking_at_the_video_s;
            }
            else
            {
                SummaryText = Resources.Device_is_not_compatible_with_Telvonex_Camera_Station;

                ExplanationText = string.Format(CultureInfo.InvariantCulture, Resources.Number_of_failing_tests, numberOfFailing);
            }
        }

        /// <summary>
        /// Returns the text of the first .xml entry in the result zip, or null after the retries
        /// run out.
        /// </summary>
        private async Task<string> GetXml()
        {
            string wizardResultPathZip = wizardState.TestResultPath;
            ZipArchive archive;

            // Wait for the result file to be finished by retrying a few times.
            try
            {
                // The open is done outside the using block so that a failure can be caught and the
                // open tried again.
                archive = ZipFile.OpenRead(wizardResultPathZip);
            }
            catch (Exception e)
            {
                if (retryCounter == MaxNumberOfAllowedRetries)
                {
                    Log.Warn("Error when trying to parse CompatibilityReport file. {0}", e);
                    WarningText = Resources.Result_file_not_found;
                    ShowWarningText = true;
                    return null;
                }

                retryCounter++;

                await Task.Delay(500);

                // Tries again by calling itself; recursion depth is bounded by
                // MaxNumberOfAllowedRetries.
                return await GetXml();
            }

            using (archive)
            {
                // Takes the first entry whose name ends in .xml in any case; reader and archive
                // are disposed once the whole text has been read.
                Stream s = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).Open();

                using (StreamReader reader = new StreamReader(s))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }

        /// <summary>
        /// Hooked to Application.Exit in the constructor; does the same folder cleanup as
        /// AppendToWizardData.
        /// </summary>
        private void OnExit(object sender, ExitEventArgs exitEventArgs)
        {
            if (videoFolderPath != null)
            {
                DeleteFilesInDirectory(videoFolderPath);
            }
        }

        private void SetVideoNotFoundWarningText()
        {
            // Keeps the message from being added twice when PlayVideo fails more than once.
            if (WarningText.Contains(Resources.Video_files_not_found))
            {
                return;
            }

            // Appends with no separator, e.g. an existing player-not-found text is followed
            // directly by the video-not-found text.
            WarningText = string.IsNullOrEmpty(WarningText) ? Resources.Video_files_not_found : WarningText + Resources.Video_files_not_found;
            ShowWarningText = true;
        }

        private void SetVideoPlayerNotFoundWarningText()
        {
            // Same duplicate guard as SetVideoNotFoundWarningText, for the player message.
            if (WarningText.Contains(Resources.Video_player_not_found))
            {
                return;
            }

            WarningText = string.IsNullOrEmpty(WarningText) ? Resources.Video_player_not_found : WarningText + Resources.Video_player_not_found;
            ShowWarningText = true;
        }
    }
}
