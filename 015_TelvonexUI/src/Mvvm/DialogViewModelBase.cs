namespace Telvonex.UI.Mvvm
{
    /// <summary>
    /// Base of the view models of windows and dialogs.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase
    {
    }
}
