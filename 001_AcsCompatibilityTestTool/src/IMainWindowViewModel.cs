using AcsCompatibilityTestTool.Wizard;

namespace AcsCompatibilityTestTool
{
    /// <summary>
    /// View model of the main window: its title and the wizard it shows.
    /// </summary>
    public interface IMainWindowViewModel
    {
        string Title { get; }

        ICttWizardControlViewModel WizardControlViewModel { get; }
    }
}
