namespace Telvonex.Onvif.Ptz
{
    /// <summary>
    /// A stored position of a media profile's PTZ node.
    /// </summary>
    public class Preset
    {
        public Preset(PresetId id, string name)
        {
            Id = id;
            Name = name;
        }

        public PresetId Id { get; }

        public string Name { get; }
    }
}
