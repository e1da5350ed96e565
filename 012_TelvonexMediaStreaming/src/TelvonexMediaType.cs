/*
 * Describes the tracks of a stream and turns a list of them into bytes and back. A track is either
 * video, with an encoding and a picture size, or audio, with only an encoding. The array keeps
 * tracks in order, drops null entries and gives the first video track and the first audio track.
 * Parse rebuilds the tracks that ToByteArray wrote, and rejects data with another version byte or
 * data that ends early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// One track of a stream: video with its encoding and size, or audio with its encoding.
    /// </summary>
    public class TelvonexMediaType
    {
        public TelvonexMediaType(VideoEncoding videoEncoding, int width, int height)
        {
            MajorFormat = MajorFormat.Video;
            VideoEncoding = videoEncoding;
            Width = width;
            Height = height;
        }

        public TelvonexMediaType(AudioEncoding audioEncoding)
        {
            MajorFormat = MajorFormat.Audio;
            AudioEncoding = audioEncoding;
        }

        public MajorFormat MajorFormat { get; }

        public VideoEncoding VideoEncoding { get; }

        public int Width { get; }

        public int Height { get; }

        public AudioEncoding AudioEncoding { get; }
    }

    /// <summary>
    /// The tracks of a stream. Its byte form (<see cref="ToByteArray"/>, <see cref="Parse"/>) is
    /// the payload of the MediaType frame and is stored in recording files: a version byte, the
    /// track count, then per track its major format, encoding, width and height (little-endian
    /// 32-bit integers).
    /// </summary>
    public class TelvonexMediaTypeArray
    {
        /// <summary>
        /// Written as the first byte; Parse refuses data whose first byte differs.
        /// </summary>
        private const byte Version = 1;

        private readonly List<TelvonexMediaType> mediaTypes;

        public TelvonexMediaTypeArray(params TelvonexMediaType[] mediaTypes)
        {
            // A null array gives an empty list, and null entries are dropped, so the count that is
            // written covers only real tracks.
            this.mediaTypes = (mediaTypes ?? new TelvonexMediaType[0]).Where(mediaType => mediaType != null).ToList();
        }

        /// <summary>
        /// Gives null when there is no video track; when there are several, the first in list order
        /// is returned.
        /// </summary>
        public TelvonexMediaType VideoMediaType => mediaTypes.FirstOrDefault(mediaType => mediaType.MajorFormat == MajorFormat.Video);

        public TelvonexMediaType AudioMediaType => mediaTypes.FirstOrDefault(mediaType => mediaType.MajorFormat == MajorFormat.Audio);

        public static TelvonexMediaTypeArray Parse(byte[] data)
        {
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(data)))
                {
                    if (reader.ReadByte() != Version)
                    {
                        throw new MediaException("Unknown media type version.");
                    }

                    // The count is not checked against the data length; data that runs out ends in
                    // an EndOfStreamException, which is turned into a MediaException below.
                    var count = reader.ReadInt32();
                    var mediaTypes = new List<TelvonexMediaType>();
                    for (var i = 0; i < count; i++)
                    {
                        var majorFormat = (MajorFormat)reader.ReadInt32();
                        var encoding = reader.ReadInt32();
                        var width = reader.ReadInt32();
                        var height = reader.ReadInt32();
                        // Any major format other than Video is read as audio, and its width and
                        // height are discarded.
                        mediaTypes.Add(majorFormat == MajorFormat.Video
                            ? new TelvonexMediaType((VideoEncoding)encoding, width, height)
                            : new TelvonexMediaType((AudioEncoding)encoding));
                    }

                    return new TelvonexMediaTypeArray(mediaTypes.ToArray());
                }
            }
            catch (EndOfStreamException e)
            {
                throw new MediaException("Media type data is cut short.", e);
            }
        }

        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Version);
                writer.Write(mediaTypes.Count);
                foreach (var mediaType in mediaTypes)
                {
                    var isVideo = mediaType.MajorFormat == MajorFormat.Video;
                    writer.Write((int)mediaType.MajorFormat);
                    // Audio tracks are written with width and height 0, because their constructor
                    // leaves both unset. Each track takes 16 bytes, so two tracks give 1 + 4 + 32
                    // = 37 bytes.
                    writer.Write(isVideo ? (int)mediaType.VideoEncoding : (int)mediaType.AudioEncoding);
                    writer.Write(mediaType.Width);
                    writer.Write(mediaType.Height);
                }

                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
