using System;
using System.Diagnostics.CodeAnalysis;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Reads a raw product file format.
    /// </summary>
    public interface IMetadataFormatReader
    {
        /// <summary>
        /// Gets or sets the current position in the input stream. Throws exceptions
        /// similar to <see cref="System.Threading.Interlocked.Exchange(int,int)"/>.
        /// </summary>
        long Position { get; set; }

        /// <summary>
        /// Get a frame at the current position, and updates the position to point to the next 
        /// frame in the file. Ignores media types as they are not stored in a file.
        /// </summary>
        /// <returns>media frame at current position</returns>
        /// <exception cref="ObjectDisposedException">if the input stream has been disposed</exception>
        MediaFrame GetFrame();

        /// <summary>
        /// Set the start time by locating the first metadata frame equal or before the start time to seek. This allows the MetadataFormatReader to deliver the metadata frames but not the media frames.
        /// </summary>
        /// <param name="startTime">the start time to seek</param>
        /// <exception cref="ObjectDisposedException">if the input stream has been disposed</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "start_time_is_value_type")]
        void SetStartTime(DateTime startTime);
    }
}
