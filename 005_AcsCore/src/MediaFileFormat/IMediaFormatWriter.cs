using System;
using System.Diagnostics.CodeAnalysis;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Provides an interface for writing a raw product file format.
    /// </summary>
    public interface IMediaFormatWriter
    {
        /// <summary>
        /// A DateTime in UTC. It is the last time we wrote data to the stream.
        /// </summary>
        DateTime LastMediaFrameStartTime { get; }

        /// <summary>
        /// Gets the current position in the output stream.
        /// </summary>
        long CurrentPosition { get; }

        /// <summary>
        /// Add a media frame to the writer. The first frame will result in a version number being written. Note that method is not thread-safe.
        /// </summary>
        /// <param name="mediaFrame">media frame to add</param>
        /// <returns>current position, i.e. the position of the added frame</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="mediaFrame"/> is null</exception>
        /// <exception cref="ArgumentException">if <paramref name="mediaFrame"/> is null</exception>
        /// <exception cref="MediaException">if a frame cannot be serialized by the media frame serializer</exception>
        /// <exception cref="ArgumentException">if the specified object has already been disposed</exception>
        /// <exception cref="InvalidOperationException">if the stream is not writable, because of any of the reasons in remarks</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "type names are used here just to be specific and avoid confusion")]
        long AddMediaFrame(MediaFrame mediaFrame);

        /// <summary>
        /// Make sure that everything is written to output.
        /// </summary>
        /// <exception cref="MediaException">if base stream could not be flushed</exception>
        void Flush();
    }
}
