namespace Telvonex.UI.Mvvm
{
    /// <summary>
    /// The application's view service; the application registers it as its single instance.
    /// </summary>
    public class ViewService
    {
    }
}
