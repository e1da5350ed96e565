namespace AcsCompatibilityTestTool.Wizard
{
    using System.Threading.Tasks;
    using System;

    /// <summary>
    /// Interface for pages in the wizard
    /// </summary>
    public interface ICttWizardPage
    {
        /// <summary>
        /// Event which can be defined by a page to trigger a navigation to the first page in the wizard
        /// </summary>
        event EventHandler<EventArgs> NavigateToFirst;

        string Title { get; }

        /// <summary>
        /// Read again after each navigation, so the value may depend on what the page currently
        /// holds.
        /// </summary>
        bool CanNavigateToFirst { get; }
        
        bool CanNavigateToNext { get; }

        bool CanStartTest { get; }

        bool CanPlayVideo { get; }

        bool ShowCancelButton { get; }

        string BackToStartButtonText { get; }

        string WarningText { get; }

        bool ShowWarningText { get; }

        /// <summary>
        /// Binds inputWizardState to page
        /// </summary>
        /// <param name="inputWizardState">state which must be bound</param>
        /// <returns>true if inputWizardState was loaded successfully, else false</returns>
        Task<bool> ApplyWizardDataToPageAsync(CttWizardState inputWizardState);

        /// <summary>
        /// Writes input from page to outputWizardState.
        /// </summary>
        /// <param name="outputWizardState">state which must be appended to</param>
        /// <returns>true if no error occured, else false.</returns>
        bool AppendToWizardData(CttWizardState outputWizardState);

        /// <summary>
        /// Returns false when nothing could be played, and the wizard then shows WarningText.
        /// </summary>
        bool PlayVideo();
    }
}
