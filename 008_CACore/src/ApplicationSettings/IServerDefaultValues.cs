namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// The values the server uses where no setting says otherwise.
    /// </summary>
    public interface IServerDefaultValues
    {
        bool DefaultUseBonjourDiscovery { get; }

        bool DefaultUseSsdpDiscovery { get; }

        bool DefaultUseWebServicesDiscovery { get; }

        bool DefaultDiscoverTelvonexOnvifCameras { get; }

        int DefaultBonjourPort { get; }
    }
}
