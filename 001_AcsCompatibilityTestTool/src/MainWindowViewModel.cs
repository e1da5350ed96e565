/*
 * Main window view model that builds the three-page test wizard and shows the tool name with the
 * entry assembly's version as the window title. Pages and the wizard provider are injected by the
 * container.
 */
using System;
using System.Reflection;
using AcsCompatibilityTestTool.Wizard;
using Telvonex.UI.Mvvm;

namespace AcsCompatibilityTestTool
{
    public class MainWindowViewModel : DialogViewModelBase, IMainWindowViewModel
    {
        /// <summary>
        /// Builds the wizard control from the starting state and the page list.
        /// </summary>
        private readonly ICttWizardControlViewModelProvider<CttWizardState> wizardControlProvider;
        private readonly TestSetupViewModel testSetupViewModel;
        private readonly ExecutingTestsViewModel executingTestsViewModel;
        private readonly TestResultsViewModel testResultsViewModel;

        public MainWindowViewModel(
            ICttWizardControlViewModelProvider<CttWizardState> wizardControlProvider,
            TestSetupViewModel testSetupViewModel,
            ExecutingTestsViewModel executingTestsViewModel,
            TestResultsViewModel testResultsViewModel)
        {
            this.wizardControlProvider = wizardControlProvider;
            this.testSetupViewModel = testSetupViewModel;
            this.executingTestsViewModel = executingTestsViewModel;
            this.testResultsViewModel = testResultsViewModel;
            InitializeWizardPages();
            Title = GetTitle();
        }

        /// <summary>
        /// Stored in the base class property bag under the key "Title". Only the constructor sets
        /// it.
        /// </summary>
        public string Title
        {
            get { return Get<string>("Title"); }
            private set { Set(value, "Title"); }
        }

        public ICttWizardControlViewModel WizardControlViewModel { get; private set; }

        private static string GetTitle()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            return string.Concat("Northwind Camera Station Device Compatibility Tool"," (v ", version, ")");
        }

        private void InitializeWizardPages()
        {
            // Array order decides page order: setup, then executing, then results.
            var pages = new ICttWizardPage[] {testSetupViewModel, executingTestsViewModel, testResultsViewModel};
            // The wizard starts with a state whose four strings are all empty.
            var wizardState = new CttWizardState(string.Empty, string.Empty, string.Empty, string.Empty);
            WizardControlViewModel = wizardControlProvider.Provide(wizardState, pages);
        }
    }
}
