namespace AcsCompatibilityTestTool.Wizard
{
    /// <summary>
    /// View model of the wizard control; its view tells it when it is shown and when it is gone.
    /// </summary>
    public interface ICttWizardControlViewModel
    {
        void OnLoaded();

        void OnUnloaded();
    }
}
