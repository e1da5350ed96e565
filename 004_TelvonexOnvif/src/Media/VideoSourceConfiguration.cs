/*
 * Immutable video source configuration: its id, the video source it uses and a name.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace Telvonex.Onvif.Media
{
    public class VideoSourceConfiguration
    {
        public VideoSourceConfiguration(VideoSourceConfigurationId id, VideoSourceId videoSource, string name)
        {
            // Only the id is checked with Parameter.RequiresNotNull, so VideoSource and Name may
            // be null.
            Parameter.RequiresNotNull(id);

            Id = id;
            VideoSource = videoSource;
            Name = name;
        }

        public VideoSourceConfigurationId Id { get; private set; }

        public VideoSourceId VideoSource { get; private set; }

        public string Name { get; private set; }
    }
}
