using System.Diagnostics.CodeAnalysis;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Provides a method for reading index format structures.
    /// </summary>
    public interface IIndexFormatReader
    {
        /// <summary>
        /// Gets the file offset of the first section.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "type names are used here just to be specific and avoid confusion")]
        long FirstSectionHeaderOffset { get; }

        /// <summary>
        /// Gets the format version of the source file.
        /// </summary>
        uint FormatVersion { get; }

        /// <summary>
        /// Creates the IndexFrameHeader structure from an offset.
        /// </summary>
        /// <param name="offset">the offset where to read the frame</param>
        /// <returns>frame at offset</returns>
        IndexFrameHeader GetFrameHeader(long offset);

        /// <summary>
        /// Creates the IndexSectionHeader structure from an offset.
        /// </summary>
        /// <param name="offset">the offset where to read the section</param>
        /// <returns>section at offset</returns>
        IndexSectionHeader GetSectionHeader(long offset);
    }
}
