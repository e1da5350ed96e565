namespace Telvonex.Onvif.Ptz
{
    /// <summary>
    /// A PTZ configuration, which a media profile takes to move the node it names.
    /// </summary>
    public class PtzConfiguration
    {
        public PtzConfiguration(ConfigurationId id, string name, NodeId nodeId)
        {
            Id = id;
            Name = name;
            NodeId = nodeId;
        }

        public ConfigurationId Id { get; }

        public string Name { get; }

        public NodeId NodeId { get; }
    }
}
