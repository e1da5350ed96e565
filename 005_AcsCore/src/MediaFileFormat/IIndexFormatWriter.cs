using System;
using System.Diagnostics.CodeAnalysis;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Provides a method for storing an index with sections data for each source MOV file. 
    /// 
    /// The implementation usually uses an in memory buffer to hold sections before they are flushed to
    /// disk.
    /// 
    /// <see cref="StartSection"/> must be called before calling <see cref="AddFrame"/>. <see cref="AddFrame"/> must not be called after calling <see cref="CloseSection"/>. 
    /// </summary>
    public interface IIndexFormatWriter
    {
        /// <summary>
        /// Adds a frame to the index of the currently started section.
        /// </summary>
        /// <param name="frame">frame to add</param>
        /// <exception cref="ArgumentNullException">if <paramref name="frame"/> is null</exception>
        /// <exception cref="InvalidOperationException">if no current section is started.</exception>
        /// <exception cref="ArgumentException">if <paramref name="frame"/> is not valid</exception>
        void AddFrame(IndexFrameHeader frame);

        /// <summary>
        /// Close contents of an already started section. 
        /// </summary>
        /// <exception cref="InvalidOperationException">if a section has not yet been started</exception>
        /// <exception cref="MediaException">if the index is empty</exception>
        void CloseSection();

        /// <summary>
        /// Starts a new section. 
        /// </summary>
        /// <exception cref="InvalidOperationException">if a section has already been started</exception>
        /// <exception cref="ObjectDisposedException">if the base stream has been disposed</exception>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "type names are used here just to be specific and avoid confusion")]
        void StartSection();

        /// <summary>
        /// Flush all data to output.
        /// </summary>
        /// <exception cref="ObjectDisposedException">if the stream has been disposed</exception>
        void Flush();
    }
}
