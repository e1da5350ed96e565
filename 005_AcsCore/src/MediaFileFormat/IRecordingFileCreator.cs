namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Creates new video recordings.
    /// </summary>
    public interface IRecordingFileCreator
    {
        /// <summary>
        /// Creates the video recording pair for a specific recording file name.
        /// </summary>
        /// <param name="fileWriterId">file writer id to create the video recording for</param>
        /// <returns>the created video recording pair</returns>
        RecordingStreamPair CreateRecordingStreamPair(FileWriterId fileWriterId);
    }
}
