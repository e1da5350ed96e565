namespace AcsCore.MediaFileFormat
{
    using System.IO;

    using Telvonex.MediaStreaming;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Utility class for creation of index files that are compatible with
    /// the access format.
    /// </summary>
    public static class IndexGenerator
    {
        /// <summary>
        /// Create an index from a media file format section.
        /// </summary>
        /// <param name="indexWriter">
        /// The <see cref="BinaryWriter"/> to write the index format to.
        /// </param>
        /// <param name="mediaReader">
        /// The <see cref="BinaryReader"/> to read the media format from.
        /// </param>
        public static void CreateIndex(BinaryWriter indexWriter, BinaryReader mediaReader)
        {
            // Both constructors reject null or non-seekable streams before any data is written.
            var indexFormatWriter = new IndexFormatWriter(indexWriter);
            var mediaFormatReader = new MediaFormatReader(mediaReader);

            // The whole media file becomes a single section.
            indexFormatWriter.StartSection();

            while (true)
            {
                // Read media format
                var position = mediaFormatReader.Position;
                MediaFrame frame;

                try
                {
                    // A read failure, including the end of a truncated file, ends the loop; frames
                    // read so far are still indexed and the section is closed.
                    frame = mediaFormatReader.GetFrame();
                }
                catch (MediaException me)
                {
                    Log.Warn("Could not read complete frame: {0}", me);
                    break;
                }

                // Write index format.
                var indexHeader = new IndexFrameHeader
                {
                    Time = frame.StartTime,
                    MajorFormat = frame.MajorFormat,
                    IsSyncPoint = frame.IsSyncPoint,
                    MediaSize = (uint)frame.GetData().Length,
                    Index = position
                };

                try
                {
                    // A media file whose first frame is not MediaType fails here, leaving a
                    // section with no frames.
                    indexFormatWriter.AddFrame(indexHeader);
                }
                catch (MediaException me)
                {
                    Log.Warn("Could not write index frame: {0}", me);
                    break;
                }
            }

            // Always reached, because only MediaException ends the loop and it is caught; this
            // clears the section's dirty flag.
            indexFormatWriter.CloseSection();
        }
    }
}
