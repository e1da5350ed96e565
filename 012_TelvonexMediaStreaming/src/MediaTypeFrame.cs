using System;
using System.Linq;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// The first frame of a stream: describes its tracks. Its data is the byte form of a
    /// <see cref="TelvonexMediaTypeArray"/>.
    /// </summary>
    public class MediaTypeFrame : MediaFrame
    {
        public MediaTypeFrame(TelvonexMediaTypeArray mediaTypes)
            : base(MajorFormat.MediaType, false, false, DateTime.MinValue, mediaTypes.ToByteArray())
        {
            MediaTypes = mediaTypes;
        }

        public TelvonexMediaTypeArray MediaTypes { get; }

        public bool ContainsVideo => MediaTypes.VideoMediaType != null;

        public bool ContainsAudio => MediaTypes.AudioMediaType != null;

        /// <summary>
        /// True when the other frame is a media type frame describing the same tracks.
        /// </summary>
        public bool HasSameContent(MediaFrame other)
        {
            return other != null && other.MajorFormat == MajorFormat.MediaType && GetData().SequenceEqual(other.GetData());
        }
    }
}
