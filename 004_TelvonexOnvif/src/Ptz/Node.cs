namespace Telvonex.Onvif.Ptz
{
    /// <summary>
    /// A pan/tilt/zoom mechanism of a device.
    /// </summary>
    public class Node
    {
        public Node(NodeId id, string name)
        {
            Id = id;
            Name = name;
        }

        public NodeId Id { get; }

        public string Name { get; }
    }
}
