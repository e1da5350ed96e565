using System;
using System.Diagnostics.CodeAnalysis;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Reads a raw product file format.
    /// </summary>
    public interface IMediaFormatReader
    {
        /// <summary>
        /// Gets or sets the current position in the input stream. Throws exceptions
        /// similar to <see cref="System.Threading.Interlocked.Exchange(System.Int64,System.Int64)"/>.
        /// </summary>
        long Position { get; set; }

        /// <summary>
        /// Get frame at offset in the file. No decoding is done for audio.
        /// </summary>
        /// <param name="offset">byte offset of the frame</param>
        /// <returns>a media frame</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "VariableCannotBeNullAndValueTypes. Using helper method. Only the audio format is a reference type.")]
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "type names are used here just to be specific and avoid confusion")]
        MediaFrame GetFrame(long offset);

        /// <summary>
        /// Get frame at offset in the file.
        /// </summary>
        /// <param name="offset">byte offset of the frame</param>
        /// <param name="isAudioFormatAac">true if the format of audio frames is MPEG-4 AAC, false if the old proprietary format</param>
        /// <returns>a media frame</returns>
        /// <exception cref="ArgumentOutOfRangeException">if argument out of range</exception>
        /// <exception cref="ObjectDisposedException">if the input stream has been disposed</exception>
        /// <exception cref="MediaException">if reading fails</exception>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "type names are used here just to be specific and avoid confusion")]
        MediaFrame GetFrame(long offset, bool isAudioFormatAac);

        /// <summary>
        /// Get a frame at the current position, and updates the position to point to the next 
        /// frame in the file. Ignores media types as they are not stored in a file.
        /// </summary>
        /// <returns>media frame at current position</returns>
        /// <exception cref="ObjectDisposedException">if the input stream has been disposed</exception>
        MediaFrame GetFrame();
    }
}
