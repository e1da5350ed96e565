using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// MetadataFormatWriter converts MediaFrames to a raw product file format that can be written externally.
    /// </summary>
    public class MetadataFormatWriter : IMetadataFormatWriter
    {
        /// <summary>
        /// Number of bytes occupied by the version number at the start of the output.
        /// </summary>
        private const long VersionSize = 4;

        private readonly BinaryWriter writer;

        /// <summary>
        /// Creates MetadataFormatWriter with a base stream. 
        /// </summary>
        /// <param name="writer">the BinaryWriter object providing the storage for the file format</param>
        public MetadataFormatWriter(BinaryWriter writer)
        {
            // The base stream must start at offset 0 because CurrentPosition is tracked here from
            // zero, not read back from the stream; a stream already holding data would make every
            // returned offset wrong.
            Parameter.RequiresNotNull(writer);
            long pos;
            try
            {
                // Reading Position can fail on streams that do not support seeking; that
                // IOException is rewrapped as MediaException so callers see one exception type for
                // stream failures.
                pos = writer.BaseStream.Position;
            }
            catch (IOException e)
            {
                throw new MediaException("Stream position could not be read.", e);
            }

            if (pos != 0)
            {
                throw new ArgumentException("Position of base stream must be 0.", "writer");
            }

            this.writer = writer;
            var currentVersion = MetadataFileFormatHandler.CurrentVersion;
            Asserter.Requires(currentVersion == MetadataFileFormatHandler.CurrentVersion);
        }

        /// <summary>
        /// Raised when the first write operation has been applied to the base stream. May be 
        /// used to initiate setup of other components that also uses the base stream.
        /// </summary>
        public event EventHandler<EventArgs> FileWritingStarted;

        /// <summary>
        /// A DateTime in UTC. It is the last time we found metadata. 
        /// </summary>
        public DateTime LastMediaFrameStartTime { get; private set; }

        /// <summary>
        /// Gets the current position in the output stream.
        /// </summary>
        public long CurrentPosition { get; private set; }

        /// <summary>
        /// Add a metadata frame to the writer output. The version number is first written if this is
        /// the first time a metadata frame is added. Note that method is not thread-safe.
        /// </summary>
        /// <param name="mediaFrame">metadata frame to add</param>
        /// <returns>current position, i.e. the position of the added metadata frame</returns>
        /// <exception cref="MediaException">if base stream cannot be written to</exception>
        /// <exception cref="ObjectDisposedException">if stream has been disposed</exception>
        public long AddMetadataFrame(MediaFrame mediaFrame)
        {
            // CurrentPosition is 0 only before the first frame, so the version header is written
            // exactly once, ahead of the first frame, and nothing is written for a writer that
            // never gets a frame.
            if (this.CurrentPosition == 0)
            {
                try
                {
                    this.writer.Write(MetadataFileFormatHandler.CurrentVersion);
                    // Flushed at once so the header reaches the stream before FileWritingStarted
                    // lets other components start using the same base stream.
                    this.writer.Flush();
                }
                catch (IOException e)
                {
                    throw new MediaException("Could not write version number.", e);
                }

                // Assumes CurrentVersion is written as a 4-byte value; if its type changed, every
                // offset returned afterwards would be off by the difference.
                CurrentPosition = VersionSize;
                OnFileWritingStarted();
            }

            // The offset returned is where this frame begins, e.g. 4 for the first frame, because
            // the position is captured before the frame's length is added.
            var position = this.CurrentPosition;
            this.LastMediaFrameStartTime = mediaFrame.StartTime;
            // Advances by the byte count reported by WriteMetadataFrame, so the next frame's
            // returned offset equals the end of this one.
            this.CurrentPosition += MetadataFileFormatHandler.WriteMetadataFrame(mediaFrame, this.writer);
            return position;
        }

        /// <summary>
        /// Make sure that everything is written to output.
        /// </summary>
        public void Flush()
        {
            try
            {
                this.writer.Flush();
            }
            catch (IOException e)
            {
                throw new MediaException("Could not flush data to output stream.", e);
            }
        }

        /// <summary>
        /// Raises the event <see cref="FileWritingStarted"/>.
        /// This method may be overridden by subclasses to add additional actions before or after raising the
        /// event.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "VariableDoesNotContainNullObject. Using helper method.")]
        protected virtual void OnFileWritingStarted()
        {
            this.RaiseEvent(this.FileWritingStarted, new EventArgs());
        }

        /// <summary>
        /// Raises an event.
        /// </summary>
        /// <typeparam name="T">event argument</typeparam>
        /// <param name="handler">event handler</param>
        /// <param name="e">event's arguments</param>
        private void RaiseEvent<T>([SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Patterns not desired for this situation.")] EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
