namespace AcsCompatibilityTestTool.Wizard
{
    using System;
    using System.Threading.Tasks;

    using Telvonex.UI.Mvvm;

    /// <summary>
    /// Base class for view models that want to be added to the wizard
    /// Page VM use a command to go to the previous and next page unlike the back and forward buttons. 
    /// This data should be passed between pages using the implemented operations. 
    /// Important that some new wizard data can contain properties from the previous page, that should not be returned back, depending on the VM.
    /// </summary>
    /// <typeparam name="TState">The wizard data that the page needs</typeparam>
    public abstract class CttWizardPageViewModelBase<TState> : ViewModelBase, ICttWizardPage
    {
        /// <summary>
        /// Gets the title of the wizard page
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// Called when the wizard is navigated to this page and provides current wizard data
        /// </summary>
        /// <param name="inputWizardState">The state currently beeing in the wizard</param>
        /// <returns>True/false depending on if the operation was successful or not</returns>
        public abstract Task<bool> ApplyWizardDataToPageAsync(CttWizardState inputWizardState);

        /// <summary>
        /// Called when the wizard is navigated to the next page, should provide updated wizard data
        /// A page vm should add its own data to the current wizard data to the next page
        /// </summary>
        /// <param name="outputWizardState">The state of the wizard that will be sent to the next page</param>
        /// <returns>True/false depending on if the operation was successful or not</returns>
        public abstract bool AppendToWizardData(CttWizardState outputWizardState);

        /// <inheritdoc />
        public virtual event EventHandler<EventArgs> NavigateToFirst;

        /// <summary>
        /// Gets a value indicating whether it should be possible to navigate to the next page
        /// </summary>
        public virtual bool CanNavigateToNext
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether it should be possible to navigate to the start page
        /// </summary>
        public virtual bool CanNavigateToFirst
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether it should be possible to start a test
        /// </summary>
        public virtual bool CanStartTest
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether it should be possible to start a video player
        /// </summary>
        public virtual bool CanPlayVideo
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether it should be possible to interrupt a test executing
        /// </summary>
        public virtual bool ShowCancelButton
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a string containing warning text to the user
        /// </summary>
        public virtual string WarningText
        {
            // Returns empty regardless of what the setter stored, so a page must override both
            // accessors to show a warning.
            get
            {
                return string.Empty;
            }

            protected set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets wether to show the warning text box on the page
        /// </summary>
        public virtual bool ShowWarningText
        {
            // Always false unless overridden, so the warning box stays hidden on pages that do not
            // override it.
            get
            {
                return false;
            }

            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Gets or sets the text of the button leading back to the start page
        /// </summary>
        public virtual string BackToStartButtonText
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
        /// Command for playing video file of the test results
        /// </summary>
        public virtual bool PlayVideo()
        {
            return true;
        }
    }
}
