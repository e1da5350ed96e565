using System;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// A searcher of recording streams.
    /// </summary>
    public interface IRecordingStreamSearcher
    {
        /// <summary>
        /// Search index stream containing the timestamp.
        /// </summary>
        /// <param name="timestamp">timestamp to match</param>
        /// <returns>recording stream pair containing the timestamp</returns>
        /// <exception cref="ObjectDisposedException">if the searcher has been disposed</exception>
        /// <exception cref="MediaException">if the index could not be parsed</exception>
        RecordingStreamPair GetRecordingStreamPair(DateTime timestamp);

        /// <summary>
        /// Search index stream containing the timestamp following the given time.
        /// </summary>
        /// <param name="timestamp">timestamp to match</param>
        /// <param name="stopTime">stop time is the last find of the eventual next recording stream pair.</param>
        /// <returns>recording stream pair containing the timestamp. May return null if the file immediately following has earlier start time (indicating a time skip) or if there are no following file.</returns>
        /// <exception cref="ObjectDisposedException">if the searcher has been disposed</exception>
        /// <exception cref="MediaException">if the index could not be parsed</exception>
        RecordingStreamPair GetNextRecordingStreamPair(DateTime timestamp, DateTime stopTime);
    }
}
