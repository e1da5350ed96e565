/*
 * Serves recording writers and readers from one folder. Writers get new files named by the current
 * number. RequestRenewal moves to the next number and tells subscribers. Readers pick the first
 * file, in ascending number order, whose last time reaches the requested timestamp. Reads open
 * files with ReadWrite sharing, so a file a writer still holds can be searched. Two instances may
 * share a folder, but each keeps its own number.
 */
using System;
using System.IO;
using System.Linq;
using AcsCore.MediaFileFormat;
using AcsCore.MediaFileFormat.Metadata;
using Telvonex.MediaStreaming;

namespace Tests.AcsCore
{
    /// <summary>
    /// File-based recording streams for the writers and readers: recordings are numbered files in one
    /// folder (1.acsm + 1.acsi, 1.acsmd, 2.acsm ...). A file holds the times up to its last frame,
    /// so a time between two files finds the later one.
    /// </summary>
    public class FolderRecordings : IRecordingStreamProvider, IRecordingStreamSearcher, IMetadataStreamSearcher
    {
        private readonly string folder;
        /// <summary>
        /// File number of the streams handed to writers. It starts at 1 and only RequestRenewal
        /// raises it, so every Provide call before a renewal creates or truncates the same files.
        /// </summary>
        private int number = 1;

        public FolderRecordings(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public event EventHandler<EventArgs> RenewalRequested;

        public FileWriterId CurrentFileWriterId => new FileWriterId(number);

        public Stream ProvideMediaStream() => File.Create(PathOf(number, MediaFileFormatHandler.DefaultFileNameSuffix));

        public Stream ProvideIndexStream() => File.Create(PathOf(number, IndexFileFormatHandler.DefaultFileNameSuffix));

        public Stream ProvideMetadataStream() => File.Create(PathOf(number, MetadataFileFormatHandler.DefaultFileNameSuffix));

        public void RequestRenewal()
        {
            // The number rises before the event fires, so handlers that open new streams get the
            // next file. If a handler throws, the exception reaches the caller and the number
            // stays raised.
            number++;
            RenewalRequested?.Invoke(this, EventArgs.Empty);
        }

        public void ResetStreams()
        {
        }

        public RecordingStreamPair GetRecordingStreamPair(DateTime timestamp) => OpenPair(FindRecording(timestamp));

        public RecordingStreamPair GetNextRecordingStreamPair(DateTime timestamp, DateTime stopTime)
        {
            var current = FindRecording(timestamp);
            // Only the file numbered one after the match counts as next, and only when its index
            // file exists. With no match, current is 0 and null comes back.
            return current > 0 && File.Exists(PathOf(current + 1, IndexFileFormatHandler.DefaultFileNameSuffix)) ? OpenPair(current + 1) : null;
        }

        public Stream GetMetadataStream(DateTime timestamp)
        {
            var found = Numbers(MetadataFileFormatHandler.DefaultFileNameSuffix).FirstOrDefault(n => LastMetadataTime(n) >= timestamp);
            // FirstOrDefault gives 0 when no file reaches the timestamp. That can't clash with a
            // real file, since numbering starts at 1.
            return found > 0 ? Open(found, MetadataFileFormatHandler.DefaultFileNameSuffix) : null;
        }

        public string PathOf(int fileNumber, string suffix) => Path.Combine(folder, fileNumber + suffix);

        private int FindRecording(DateTime timestamp)
        {
            return Numbers(IndexFileFormatHandler.DefaultFileNameSuffix).FirstOrDefault(n =>
            {
                using (var index = new BinaryReader(Open(n, IndexFileFormatHandler.DefaultFileNameSuffix)))
                {
                    // The stop time of the last section is the latest time the file holds. A
                    // timestamp past every file finds none and returns 0.
                    return new IndexSearcher(new IndexFormatReader(index)).GetLastSectionHeader().StopTime >= timestamp;
                }
            });
        }

        private DateTime LastMetadataTime(int fileNumber)
        {
            using (var metadata = new BinaryReader(Open(fileNumber, MetadataFileFormatHandler.DefaultFileNameSuffix)))
            {
                var reader = new MetadataFormatReader(metadata);
                // An empty metadata file keeps MinValue, so it only matches a timestamp of
                // MinValue itself.
                var last = DateTime.MinValue;
                for (var frame = reader.GetFrame(); frame.MajorFormat != MajorFormat.EndOfStream; frame = reader.GetFrame())
                {
                    last = frame.StartTime;
                }

                return last;
            }
        }

        /// <summary>
        /// File names are parsed as numbers and sorted numerically, so 10 comes after 9. A name
        /// that isn't a number makes int.Parse throw.
        /// </summary>
        private int[] Numbers(string suffix) => Directory.GetFiles(folder, "*" + suffix)
            .Select(file => int.Parse(Path.GetFileNameWithoutExtension(file))).OrderBy(n => n).ToArray();

        private RecordingStreamPair OpenPair(int fileNumber) => fileNumber > 0
            ? new RecordingStreamPair(Open(fileNumber, MediaFileFormatHandler.DefaultFileNameSuffix), Open(fileNumber, IndexFileFormatHandler.DefaultFileNameSuffix))
            : null;

        private Stream Open(int fileNumber, string suffix) => new FileStream(PathOf(fileNumber, suffix), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }
}
