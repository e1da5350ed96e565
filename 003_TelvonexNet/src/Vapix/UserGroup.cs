namespace Telvonex.Vapix
{
    /// <summary>
    /// The user group whose request path a VAPIX call takes.
    /// </summary>
    public enum UserGroup
    {
        Viewer
    }
}
