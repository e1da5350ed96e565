namespace AcsCompatibilityTestTool.Wizard
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for mapping wizardState to a wizard control view model
    /// </summary>
    /// <typeparam name="TState">Wizard state to adapt</typeparam>
    public interface ICttWizardControlViewModelProvider<TState>
    {
        /// <summary>
        /// Builds the wizard control for a given state and page order; the first page in the order
        /// is shown first.
        /// </summary>
        ICttWizardControlViewModel Provide(TState wizardState, IEnumerable<ICttWizardPage> wizardPages);
    }
}
