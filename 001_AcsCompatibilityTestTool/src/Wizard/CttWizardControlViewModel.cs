/*
 * Drives a step-by-step wizard over a fixed, ordered list of pages that share one CttWizardState.
 * Moving on always asks the current page to write its input into the state first, and it stays put
 * with that page's warning if this fails. The next page then loads from the state asynchronously.
 * Completion of a test in the service advances the wizard too, but only between OnLoaded and
 * OnUnloaded. Most bound properties read straight through to the current page, so the control
 * raises change notification for all of them after each page switch.
 */
namespace AcsCompatibilityTestTool.Wizard
{
    using System.Linq;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using System.Diagnostics;
    

    using Telvonex.UI.Mvvm;

    using Telvonex.Core.Logging;

    public class CttWizardControlViewModel : ViewModelBase, ICttWizardControlViewModel
    {
        readonly ReadOnlyCollection<ICttWizardPage> wizardPages;
        readonly ICttService cttService;
        readonly CttWizardState wizardState;

        /// <summary>
        /// The commands' can-execute checks read the current page's flags at call time. An empty
        /// page sequence makes First throw, and the sequence is enumerated twice, once for the copy
        /// and once for First.
        /// </summary>
        public CttWizardControlViewModel(ICttService cttService, CttWizardState wizardState, IEnumerable<ICttWizardPage> wizardPages)
        {
            BackToStartCommand = new RelayCommandAsync(NavigateToFirstPageAsync, () =>  CanNavigateToFirstPage );
            StartTestCommand = new RelayCommandAsync(NavigateToNextPageAsync, () => CanNavigateToNextPage );
            PlayVideoCommand = new RelayCommand(PlayVideo);
            ShowFaqPageCommand = new RelayCommand(ShowFaqPage);

            this.wizardPages = wizardPages.ToList().AsReadOnly(); 

            this.cttService = cttService;
            this.wizardState = wizardState;
            CurrentWizardPage = wizardPages.First();
        }

        public ICttWizardPage CurrentWizardPage { get { return Get<ICttWizardPage>(); } private set { Set(value); } }

        /// <summary>
        /// These are recomputed from CurrentWizardPage on every get, so they only look current to
        /// the view after NotifyAllPropertiesChanged.
        /// </summary>
        public bool ShowCancelButton { get { return CurrentWizardPage.ShowCancelButton; } }
        public bool CanPlayVideo { get { return CurrentWizardPage.CanPlayVideo; } }
        public bool CanStartTest { get { return CurrentWizardPage.CanStartTest; } }
        public bool CanNavigateToFirstPage { get { return CurrentWizardPage.CanNavigateToFirst; } }
        public bool CanNavigateToNextPage { get { return CurrentWizardPage.CanNavigateToNext; } }
        public ICommand BackToStartCommand { get; }
        public ICommand StartTestCommand { get; }
        public ICommand PlayVideoCommand { get; }
        public ICommand ShowFaqPageCommand { get; }

        public string BackToStartButtonText { get { return CurrentWizardPage.BackToStartButtonText; } }
        public string WarningText { get { return Get<string>(); } set { Set(value); } }
        public bool ShowWarningText { get { return Get<bool>(); } set { Set(value); } }
        public string Title { get { return CurrentWizardPage.Title; } }

        public override void OnLoaded()
        {
            base.OnLoaded();
            // Subscribing here and detaching in OnUnloaded limits automatic advancing to while the
            // view is loaded.
            cttService.TestCompleted += OnTestCompleted;
        }

        public override void OnUnloaded()
        {
            base.OnUnloaded();
            cttService.TestCompleted -= OnTestCompleted;
        }

        void ShowFaqPage()
        {
            Process.Start("http://www.vendor-support.example/faq/FAQ116206");

        }

        void OnTestCompleted(object sender, System.EventArgs cttEventArgs)
        {
            Log.Info("ControlEvent - Test completed. Navigate to next page");
            // Runs without awaiting, since event handlers are void; FailOnFaulted is applied to
            // the returned task.
            NavigateToNextPageAsync().FailOnFaulted();
        }
        
        /// <summary>
        /// Order matters: save the page's input, advance by index, notify, await loading the new
        /// page, and notify again so its warning and flags show.
        /// </summary>
        async Task NavigateToNextPageAsync()
        {
            Log.Info("ControlEvent - Navigate to next page");
            ShowWarningText = false;
            var result = CurrentWizardPage.AppendToWizardData(wizardState);
            var currentPageIndex = wizardPages.IndexOf(CurrentWizardPage);
            if (!result)
            {
                Log.Info("Append to wizard data failed on page {0}.", currentPageIndex);
                WarningText = CurrentWizardPage.WarningText;                
                ShowWarningText = CurrentWizardPage.ShowWarningText;
                return;
            }

            // Advancing from the last page indexes one past the end of the list.
            CurrentWizardPage = wizardPages[++currentPageIndex];

            Log.Info("Navigated to page {0}", currentPageIndex);
            // Notifying before the await refreshes the view to the new page while its data still
            // loads.
            NotifyAllPropertiesChanged();

            var applyResult = await CurrentWizardPage.ApplyWizardDataToPageAsync(wizardState);
            if (!applyResult)
            {
                Log.Info("Apply to wizard data to page {0} failed.", currentPageIndex);
                WarningText = CurrentWizardPage.WarningText;
                ShowWarningText = CurrentWizardPage.ShowWarningText;
            }

            NotifyAllPropertiesChanged();
        }

        void PlayVideo()
        {
            var result = CurrentWizardPage.PlayVideo();
            if (result) return;

            WarningText = CurrentWizardPage.WarningText;
            // Unlike navigation, a failed play always shows the warning, ignoring the page's own
            // ShowWarningText.
            ShowWarningText = true;
        }

        async Task NavigateToFirstPageAsync()
        {
            Log.Info("ControlEvent - navigate to first page");
            ShowWarningText = false;

            // A running test page is cancelled before its data is saved and the wizard resets.
            var currentPage = CurrentWizardPage as ExecutingTestsViewModel;
            currentPage?.Cancel();

            var result = CurrentWizardPage.AppendToWizardData(wizardState);
            if (!result)
            {
                Log.Info("Append to wizard data failed on page {0}.", wizardPages.IndexOf(CurrentWizardPage));
                WarningText = CurrentWizardPage.WarningText;                
                ShowWarningText = CurrentWizardPage.ShowWarningText;
                return;
            }

            // Here no notification is raised until loading the first page has finished.
            CurrentWizardPage = wizardPages[0];
            Log.Info("Navigated to first page");

            var applyResult = await CurrentWizardPage.ApplyWizardDataToPageAsync(wizardState);
            if (!applyResult)
            {
                Log.Info("Apply to wizard data to page 0 failed.");
                WarningText = CurrentWizardPage.WarningText;
                ShowWarningText = CurrentWizardPage.ShowWarningText;
            }

            NotifyAllPropertiesChanged();
        }
    }
}
