namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Settings an administrator of the server may set; a getter returns null for a value that is
    /// not set.
    /// </summary>
    public interface IServerAdminSettings
    {
        int? GetBonjourPort();
    }
}
