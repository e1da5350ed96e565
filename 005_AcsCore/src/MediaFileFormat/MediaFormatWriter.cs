/*
 * Writes a media file: the constructor emits the current format version as a four-byte header at
 * stream position 0, and each AddMediaFrame appends one frame through MediaFileFormatHandler. The
 * writer counts its own byte offset instead of querying the stream. It hands back each frame's
 * start offset, which MediaFormatReader.GetFrame accepts later.
 */
using System;
using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using System.Diagnostics.CodeAnalysis;

namespace AcsCore.MediaFileFormat
{
    public class MediaFormatWriter : IMediaFormatWriter
    {
        private readonly BinaryWriter writer;

        private long currentStreamPosition;

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated.")]
        public MediaFormatWriter(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            long position;
            try
            {
                position = writer.BaseStream.Position;
            }
            catch (IOException e)
            {
                throw new MediaException("Stream position could not be read.", e);
            }
            // The tracked offsets assume the header sits at the very start of the stream.
            if (position != 0)
            {
                throw new ArgumentException("Position of base stream must be 0.", "writer");
            }

            this.writer = writer;

            try
            {
                writer.Write(MediaFileFormatHandler.CurrentVersion);
                writer.Flush();
            }
            catch (IOException e)
            {
                throw new MediaException("Could not write version number.", e);
            }

            Asserter.Requires(MediaFileFormatHandler.CurrentVersion is uint);
            // The header occupies four bytes, so the first frame starts at offset 4.
            currentStreamPosition = sizeof(uint);
        }

        public DateTime LastMediaFrameStartTime { get; private set; }
        public long CurrentPosition
        {
            get
            {
                return currentStreamPosition;
            }
        }

        public long AddMediaFrame(MediaFrame mediaFrame)
        {
            // Example: a first frame with a 100-byte payload returns 4 and moves the offset to 4 +
            // 21 + 100 = 125.
            long entryPosition = currentStreamPosition;
            LastMediaFrameStartTime = mediaFrame.StartTime;

            currentStreamPosition += MediaFileFormatHandler.WriteMediaFrame(mediaFrame, writer);
            return entryPosition;
        }

        public void Flush()
        {
            try
            {
                writer.Flush();
            }
            catch (IOException e)
            {
                throw new MediaException("Could not flush data to output stream.", e);
            }
        }
    }
}
