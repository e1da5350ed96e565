using System;
using System.IO;

namespace AcsCore.MediaFileFormat.Metadata
{
    /// <summary>
    /// Represents a class that searches for the correct metadata stream.
    /// </summary>
    public interface IMetadataStreamSearcher
    {
        /// <summary>
        /// Searches the metadata stream that contains the given timestamp.
        /// </summary>
        /// <param name="timestamp">searched timestamp</param>
        /// <returns>stream containing timestamp <c>null</c> if no such stream exists</returns>
        /// <exception cref="MediaException">if search failed</exception>
        Stream GetMetadataStream(DateTime timestamp);
    }
}
