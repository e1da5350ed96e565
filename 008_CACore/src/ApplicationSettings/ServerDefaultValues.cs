namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Every discovery protocol on; the maker's own cameras are found over their own protocols
    /// rather than as ONVIF devices; Bonjour on the multicast DNS port.
    /// </summary>
    public class ServerDefaultValues : IServerDefaultValues
    {
        public bool DefaultUseBonjourDiscovery => true;

        public bool DefaultUseSsdpDiscovery => true;

        public bool DefaultUseWebServicesDiscovery => true;

        public bool DefaultDiscoverTelvonexOnvifCameras => false;

        public int DefaultBonjourPort => 5353;
    }
}
