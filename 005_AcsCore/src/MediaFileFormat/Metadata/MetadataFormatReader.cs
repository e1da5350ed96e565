using System.IO;
using Telvonex.Core.Contracts;
using Telvonex.MediaStreaming;
using System;
using Telvonex.Core.Logging;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Metadata format reader.
    /// </summary>
    public class MetadataFormatReader : IMetadataFormatReader
    {
        private readonly BinaryReader reader;
        private bool isInitialized;
        private uint formatVersion;

        private DateTime latestFrameTime = DateTime.MinValue;
        private DateTime targetFrameTime = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataFormatReader"/> class.
        /// </summary>
        /// <param name="reader">Binary reader.</param>
        public MetadataFormatReader(BinaryReader reader)
        {
            Parameter.RequiresNotNull(reader);
            // A seekable stream is required because Position can be set directly.
            Parameter.Requires(reader.BaseStream.CanSeek);

            this.reader = reader;
        }

        /// <summary>
        /// Gets or sets the position of the stream.
        /// </summary>
        /// <value>The position.</value>
        public long Position
        {
            get
            {
                // The version header is read first, so positions are only used after the first 4
                // bytes have been consumed.
                this.InitializeIfNecessary();

                return this.reader.BaseStream.Position;
            }

            set
            {
                this.InitializeIfNecessary();

                this.reader.BaseStream.Position = value;
            }
        }

        /// <summary>
        /// Gets next frame in the stream.
        /// </summary>
        /// <returns>Next frame, or EOS frame when no more frames are available.</returns>
        public MediaFrame GetFrame()
        {
            this.InitializeIfNecessary();

            try
            {
                MediaFrame frame;
                do
                {
                    // Frames earlier than the target are read and thrown away; for example, with a
                    // target of 10:00:05, frames at :03 and :04 are skipped.
                    frame = MetadataFileFormatHandler.ReadMetadataFrame(this.reader, this.formatVersion);
                    this.latestFrameTime = frame.StartTime;
                }
                while (this.latestFrameTime < this.targetFrameTime);

                // Moving the target to the returned frame's time means later calls won't return
                // any frame older than it.
                this.targetFrameTime = frame.StartTime;

                return frame;
            }
            catch (MediaException e)
            {
                // Hitting the end of the stream mid-read is reported as an end-of-stream frame
                // instead of an exception.
                if (e.InnerException is EndOfStreamException)
                {
                    return MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.FileError);
                }

                throw;
            }
        }

        /// <summary>
        /// Sets the start time and seeks to the closest frame.
        /// </summary>
        /// <param name="startTime">Start time.</param>
        public void SetStartTime(DateTime startTime)
        {
            Log.Debug("Set start time {0:yyyy-MM-dd HH:mm:ss.fffffff}", startTime);
            // This only sets the target; the skipping happens on the next GetFrame call.
            this.targetFrameTime = startTime;
        }

        /// <summary>
        /// Performs initialization if it has not already been performed.
        /// </summary>
        private void InitializeIfNecessary()
        {
            if (!this.isInitialized)
            {
                this.Initialize();
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Every file begins with a 4-byte version number that chooses the frame layout for
                // the rest of the file.
                this.formatVersion = this.reader.ReadUInt32();
            }
            catch (IOException e)
            {
                throw new MediaException("Could not read format version.", e);
            }
            catch (OperationCanceledException e)
            {
                throw new MediaException("Could not read format version.", e);
            }

            Log.Debug("Found media file version {0}", this.formatVersion);

            // The flag is set only after a successful read, so a failure is retried on the next
            // access.
            this.isInitialized = true;
        }
    }
}
