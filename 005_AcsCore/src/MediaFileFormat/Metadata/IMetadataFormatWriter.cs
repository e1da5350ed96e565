using System;
using System.Diagnostics.CodeAnalysis;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Provides an interface for writing a raw product file format.
    /// </summary>
    public interface IMetadataFormatWriter
    {
        /// <summary>
        /// Raised when the first write operation has been applied to the base stream. May be 
        /// used to initiate setup of other components that also uses the base stream.
        /// </summary>
        event EventHandler<EventArgs> FileWritingStarted;

        /// <summary>
        /// A DateTime in UTC. It is the last time we found metadata. 
        /// </summary>
        DateTime LastMediaFrameStartTime { get; }

        /// <summary>
        /// Gets the current position in the output stream.
        /// </summary>
        long CurrentPosition { get; }

        /// <summary>
        /// Add a metadata frame to the writer output. The version number is first written if this is
        /// the first time a metadata frame is added. Note that method is not thread-safe.
        /// </summary>
        /// <param name="mediaFrame">metadata frame to add</param>
        /// <returns>current position, i.e. the position of the added metadata frame</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="mediaFrame"/> is null</exception>
        /// <exception cref="ArgumentException">if <paramref name="mediaFrame"/> is null</exception>
        /// <exception cref="MediaException">if base stream cannot be written to</exception>
        /// <exception cref="ObjectDisposedException">if stream has been disposed</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "type names are used here just to be specific and avoid confusion")]
        long AddMetadataFrame(MediaFrame mediaFrame);

        /// <summary>
        /// Make sure that everything is written to output.
        /// </summary>
        void Flush();
    }
}
