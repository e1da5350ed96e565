/*
 * Drives the recording pipeline through files in a temporary folder. Record writes the synthetic
 * Frames sequence through MultipleFileWriter into FolderRecordings, and Read reads it back through
 * MultipleFileReader over the same provider. VideoIndexes turns the frames read back into frame
 * numbers, so each test compares them with plain integer ranges. Other tests exercise the frame
 * format checks, index rebuilding, renewals and their failures, metadata splitting, export, and
 * rate limiting. Each test instance gets its own folder, and Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AcsCore.AsfExport;
using AcsCore.MediaFileFormat;
using AcsCore.MediaFileFormat.Metadata;
using Telvonex.MediaStreaming;
using Xunit;

namespace Tests.AcsCore
{
    public class RecordingTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Shared media type with an H264 640x480 video track and an AAC audio track. Tests compare
        /// read-back and exported data against it.
        /// </summary>
        private static readonly MediaTypeFrame MediaType = new MediaTypeFrame(new TelvonexMediaTypeArray(
            new TelvonexMediaType(VideoEncoding.H264, 640, 480), new TelvonexMediaType(AudioEncoding.Aac)));

        /// <summary>
        /// xUnit creates a new instance for each test, so each test writes to a fresh folder and
        /// tests can't see each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "acscore-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// 4 s at 25 fps: a key frame (1000 bytes) every 10th video frame, delta frames of 200
        /// bytes, and an audio frame 20 ms after each video frame.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Deletion can fail while a file is still open. The IOException is swallowed so
                // that a leftover folder does not fail the test.
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        private static IEnumerable<MediaFrame> Frames(MediaTypeFrame mediaType = null, DateTime? start = null)
        {
            // Frames of a second sequence start at the given time. Indexes from VideoIndexes are
            // still counted from T0, so a sequence starting at VideoTime(100) yields 100 and up.
            var t0 = start ?? T0;
            yield return mediaType ?? MediaType;
            yield return new MediaFrame(MajorFormat.Configuration, false, false, t0, new byte[] { 0, 0, 0, 1, 0x67 });
            for (var i = 0; i < 100; i++)
            {
                // Frame i is at i × 40 ms and is a 1000-byte key frame when i is a multiple of 10.
                // So video frames 0, 10, …, 90 are sync points, 10 in all.
                yield return new MediaFrame(MajorFormat.Video, i % 10 == 0, false, VideoTime(i, t0), new byte[i % 10 == 0 ? 1000 : 200]);
                yield return new MediaFrame(MajorFormat.Audio, false, false, VideoTime(i, t0).AddMilliseconds(20), new byte[50]);
            }
        }

        private static DateTime VideoTime(int i, DateTime? start = null) => (start ?? T0).AddMilliseconds(40 * i);

        /// <summary>
        /// Stop and Dispose run before the provider is returned, so every file is complete when a
        /// test reads it.
        /// </summary>
        private FolderRecordings Record(long splitSize = 10000, IEnumerable<MediaFrame> frames = null)
        {
            var recordings = new FolderRecordings(folder);
            var writer = new MultipleFileWriter(recordings, new FileSizeSplittingStrategy(splitSize));
            writer.Start();
            foreach (var frame in frames ?? Frames())
            {
                writer.Write(frame);
            }

            writer.Stop();
            writer.Dispose();
            return recordings;
        }

        private static List<MediaFrame> ReadAll(IMediaFrameReadFilter reader, int max = 1000)
        {
            var frames = new List<MediaFrame>();
            // Collecting stops at null, after an EndOfStream frame (which is kept), or after max
            // frames.
            for (var frame = reader.Read(); frame != null && frames.Count < max; frame = reader.Read())
            {
                frames.Add(frame);
                if (frame.MajorFormat == MajorFormat.EndOfStream)
                {
                    break;
                }
            }

            return frames;
        }

        private static List<MediaFrame> Read(FolderRecordings recordings, DateTime from, DateTime to, StartPosition position,
            MediaFrameDataRateLimiter dataRateLimiter = null, MediaFrameRateLimiter frameRateLimiter = null)
        {
            using (var reader = new MultipleFileReader(recordings, dataRateLimiter, frameRateLimiter))
            {
                reader.SetTimeInterval(from, to, position);
                reader.Start();
                return ReadAll(reader);
            }
        }

        /// <summary>
        /// The end-of-stream frame carries its reason as a little int32 in its first four bytes.
        /// </summary>
        private static EndOfStreamDescription Description(MediaFrame endOfStream) => (EndOfStreamDescription)BitConverter.ToInt32(endOfStream.GetData(), 0);

        private static int[] VideoIndexes(IEnumerable<MediaFrame> frames) =>
            frames.Where(f => f.MajorFormat == MajorFormat.Video).Select(f => (int)((f.StartTime - T0).TotalMilliseconds / 40)).ToArray();

        [Fact]
        public void RecordsIntoSplitFilesAndReadsBackFromATimeBothWays()
        {
            var recordings = Record();
            // Each group of ten video frames with its audio is about 1000 + 9 × 200 + 10 × 50 =
            // 3300 bytes, so 10000-byte files split the roughly 33000 bytes several times.
            Assert.True(File.Exists(recordings.PathOf(3, IndexFileFormatHandler.DefaultFileNameSuffix)), "the size split made at least three files");

            var from = VideoTime(37);
            var before = Read(recordings, from, VideoTime(87), StartPosition.BeforeOrAtStartTime);
            Assert.True(MediaType.HasSameContent(before[0]));
            Assert.Equal(MajorFormat.Configuration, before[1].MajorFormat);
            // Reading before or at frame 37 starts at key frame 30 and ends at frame 87, which
            // gives frames 30 to 87: 58 frames.
            Assert.Equal(Enumerable.Range(30, 58), VideoIndexes(before));
            Assert.True(before.First(f => f.MajorFormat == MajorFormat.Video).IsSyncPoint);
            var audio = before.Where(f => f.MajorFormat == MajorFormat.Audio).Select(f => f.StartTime).ToList();
            Assert.Equal(audio.OrderBy(t => t), audio);
            // Audio follows each video frame by 20 ms. Frame 86's audio (3460 ms) fits before the
            // end at 3480 ms, but frame 87's audio (3500 ms) does not, so audio 30 to 86 gives 57
            // frames.
            Assert.Equal(57, audio.Count);
            Assert.Equal(EndOfStreamDescription.TimeIntervalEnded, Description(before.Last()));

            var after = Read(recordings, from, VideoTime(99), StartPosition.AfterStartTime);
            // After the start time, reading begins at the next key frame, 40, and runs to 99: 60
            // frames.
            Assert.Equal(Enumerable.Range(40, 60), VideoIndexes(after));
        }

        [Fact]
        public void RebuiltIndexFindsTheSamePositions()
        {
            // A split size this large keeps the whole recording in file 1, so one index covers
            // every frame.
            var recordings = Record(splitSize: 1000000);
            var media = File.ReadAllBytes(recordings.PathOf(1, MediaFileFormatHandler.DefaultFileNameSuffix));
            var rebuilt = new MemoryStream();
            IndexGenerator.CreateIndex(new BinaryWriter(rebuilt), new BinaryReader(new MemoryStream(media)));
            var original = File.ReadAllBytes(recordings.PathOf(1, IndexFileFormatHandler.DefaultFileNameSuffix));

            foreach (var position in new[] { StartPosition.BeforeOrAtStartTime, StartPosition.AfterStartTime })
            {
                var read = new[] { original, rebuilt.ToArray() }.Select(index =>
                {
                    var reader = new FileFormatReader(new MediaFormatReader(new BinaryReader(new MemoryStream(media))), new IndexFormatReader(new BinaryReader(new MemoryStream(index))));
                    reader.Start();
                    reader.SetStartTime(VideoTime(45), position);
                    return ReadAll(reader).Select(f => f.MajorFormat + " " + f.StartTime.Ticks + " " + f.GetData().Length).ToList();
                }).ToList();

                Assert.Equal(read[0], read[1]);
                // Index 2 is the first video frame after the media type and configuration frames.
                // From time 45 it is key frame 40 before, or key frame 50 after, each 1000 bytes.
                Assert.Equal(position == StartPosition.BeforeOrAtStartTime ? "Video " + VideoTime(40).Ticks + " 1000" : "Video " + VideoTime(50).Ticks + " 1000", read[0][2]);
            }
        }

        [Fact]
        public void RecordingFormatChecksFramesOnWriteAndRead()
        {
            var writer = new MultipleFileWriter(new FolderRecordings(folder), new FileSizeSplittingStrategy(10000));
            writer.Start();
            // A frame before any media type is refused. After the media type, a delta frame is
            // still refused until a key frame has been written.
            Assert.Throws<ArgumentException>(() => writer.Write(new MediaFrame(MajorFormat.Video, true, false, T0, new byte[1])));
            writer.Write(MediaType);
            Assert.Throws<ArgumentException>(() => writer.Write(new MediaFrame(MajorFormat.Video, false, false, T0, new byte[1])));
            writer.Write(new MediaFrame(MajorFormat.Video, true, false, T0, new byte[1]));
            // Even after the key frame, a delta frame at the key frame's own time is expected to
            // be refused.
            Assert.Throws<ArgumentException>(() => writer.Write(new MediaFrame(MajorFormat.Video, false, false, T0, new byte[1])));
            writer.Stop();

            var record = new MemoryStream();
            foreach (var format in new[] { MajorFormat.MediaType, MajorFormat.Configuration, MajorFormat.Video, MajorFormat.Text })
            {
                MediaFileFormatHandler.WriteMediaFrame(new MediaFrame(format, false, false, T0, new byte[3]), new BinaryWriter(record));
            }

            record.Position = 0;
            var reader = new BinaryReader(record);
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(DigitalSignatureResult.Pass, MediaFileFormatHandler.ReadMediaFrame(reader, MediaFileFormatHandler.CurrentVersion).DigitalSignatureValidity);
            }

            // The first three frames read back with a passing signature, but reading the fourth,
            // the Text frame, is expected to throw.
            Assert.Throws<MediaException>(() => MediaFileFormatHandler.ReadMediaFrame(reader, MediaFileFormatHandler.CurrentVersion));

            var tampered = new MemoryStream();
            MediaFileFormatHandler.WriteMediaFrame(new MediaFrame(MajorFormat.Video, true, false, T0, new byte[] { 1, 2, 3 }), new BinaryWriter(tampered));
            var bytes = tampered.ToArray();
            bytes[21]++;    // the first payload byte, after the 21 header bytes
            Assert.Equal(DigitalSignatureResult.Fail, MediaFileFormatHandler.ReadMediaFrame(new BinaryReader(new MemoryStream(bytes)), MediaFileFormatHandler.CurrentVersion).DigitalSignatureValidity);
        }

        [Fact]
        public void AForcedSplitOnADeltaFrameStartsTheNextFileWithItsHeaders()
        {
            var recordings = new FolderRecordings(folder);
            // 500-byte frames with key frames only at 0 and 20. The test expects frame 6 to be the
            // one that cannot fit, so the split falls on a delta frame.
            var writer = new MultipleFileWriter(recordings, new FileSizeSplittingStrategyExtended(1000, 3000));
            writer.Start();
            writer.Write(MediaType);
            writer.Write(new MediaFrame(MajorFormat.Configuration, false, false, T0, new byte[] { 0, 0, 0, 1, 0x67 }));
            var refused = new List<int>();
            for (var i = 0; i < 24; i++)
            {
                try
                {
                    writer.Write(new MediaFrame(MajorFormat.Video, i % 20 == 0, false, VideoTime(i), new byte[500]));
                }
                catch (Exception e) when (e is MediaException || e is ArgumentException)
                {
                    refused.Add(i);    // the frame that forces the split, then the ones before the next key frame
                }
            }

            writer.Stop();
            Assert.Equal(Enumerable.Range(6, 14), refused);
            var frames = Read(recordings, T0, VideoTime(23), StartPosition.BeforeOrAtStartTime);
            // The frames kept are 0 to 5 in the first file and 20 to 23 in the next. Each file
            // starts with its own configuration frame, so two are read.
            Assert.Equal(Enumerable.Range(0, 6).Concat(Enumerable.Range(20, 4)), VideoIndexes(frames));
            Assert.Equal(2, frames.Count(f => f.MajorFormat == MajorFormat.Configuration));
        }

        [Fact]
        public void AFailedRenewalLeavesTheWritersStoppedSoTheyStartAgain()
        {
            var mediaRecordings = new FolderRecordings(folder);
            // Two providers on one folder each keep their own number, one feeding the media writer
            // and one the metadata writer.
            var metadataRecordings = new FolderRecordings(folder);
            var media = new MultipleFileWriter(mediaRecordings, new FileSizeSplittingStrategy(1000000));
            var metadata = new MetadataFileWriter(metadataRecordings);
            var blocked = new[] { mediaRecordings.PathOf(2, MediaFileFormatHandler.DefaultFileNameSuffix), metadataRecordings.PathOf(2, MetadataFileFormatHandler.DefaultFileNameSuffix) };
            // A directory under the next file's path makes File.Create fail, so the renewal's
            // handler throws.
            Array.ForEach(blocked, path => Directory.CreateDirectory(path));    // the next files cannot be created
            media.Start();
            metadata.Start();
            media.Write(MediaType);
            metadata.Write(new MediaFrame(MajorFormat.Metadata, false, false, T0, Encoding.UTF8.GetBytes("<event 0/>")));
            Assert.Throws<MediaException>(() => mediaRecordings.RequestRenewal());
            Assert.Throws<MediaException>(() => metadataRecordings.RequestRenewal());
            media.Write(new MediaFrame(MajorFormat.Video, true, false, T0, new byte[1]));
            // After the failed renewal, these writes don't throw, but they are not recorded. The
            // asserts at the end find neither video frame 0 nor event 1.
            metadata.Write(new MediaFrame(MajorFormat.Metadata, false, false, T0.AddSeconds(1), Encoding.UTF8.GetBytes("<event 1/>")));

            Array.ForEach(blocked, path => Directory.Delete(path));
            // Starting again after the paths are cleared writes file 2, since the failed renewal
            // had already raised the number. The media type must be written again before video.
            media.Start();
            metadata.Start();
            media.Write(MediaType);
            media.Write(new MediaFrame(MajorFormat.Video, true, false, VideoTime(2), new byte[1]));
            metadata.Write(new MediaFrame(MajorFormat.Metadata, false, false, T0.AddSeconds(2), Encoding.UTF8.GetBytes("<event 2/>")));
            media.Stop();
            metadata.Stop();
            // File 1 holds only a media type, so the only video read back is frame 2 from file 2.
            Assert.Equal(new[] { 2 }, VideoIndexes(Read(mediaRecordings, T0, VideoTime(2), StartPosition.BeforeOrAtStartTime)));
            using (var reader = new MetadataFileReader(metadataRecordings))
            {
                reader.SetTimeInterval(T0, T0.AddHours(1));
                reader.Start();
                Assert.Equal(new[] { "<event 0/>", "<event 2/>" }, ReadAll(reader).Where(f => f.MajorFormat == MajorFormat.Metadata).Select(f => Encoding.UTF8.GetString(f.GetData())));
            }
        }

        [Fact]
        public void DisposingStartedWritersStopsThemAndDetachesThemFromRenewals()
        {
            var recordings = new FolderRecordings(folder);
            var media = new MultipleFileWriter(recordings, new FileSizeSplittingStrategy(1000000));
            var metadata = new MetadataFileWriter(recordings);
            media.Start();
            metadata.Start();
            Frames().ToList().ForEach(media.Write);
            metadata.Write(new MediaFrame(MajorFormat.Metadata, false, false, T0, Encoding.UTF8.GetBytes("<event/>")));
            media.Dispose();
            metadata.Dispose();
            // The provider is shared with both disposed writers. A renewal now creates no file 2,
            // which shows neither writer still handles the event.
            recordings.RequestRenewal();

            Assert.False(File.Exists(recordings.PathOf(2, MediaFileFormatHandler.DefaultFileNameSuffix)));
            Assert.False(File.Exists(recordings.PathOf(2, MetadataFileFormatHandler.DefaultFileNameSuffix)));
            // All 100 frames read back, so disposing completed file 1.
            Assert.Equal(Enumerable.Range(0, 100), VideoIndexes(Read(recordings, T0, VideoTime(99), StartPosition.BeforeOrAtStartTime)));
        }

        [Fact]
        public void ReadingEndsWithoutRecordingOrAtAChangedMediaType()
        {
            // With no recording at all, the reader yields only an EndOfStream frame with the Error
            // reason.
            Assert.Equal(EndOfStreamDescription.Error, Description(Read(new FolderRecordings(folder), T0, T0.AddHours(1), StartPosition.BeforeOrAtStartTime).Single()));

            var otherType = new MediaTypeFrame(new TelvonexMediaTypeArray(new TelvonexMediaType(VideoEncoding.H264, 1280, 720)));
            var recordings = Record(frames: Frames().Concat(Frames(otherType, VideoTime(100))));
            var frames = Read(recordings, T0, T0.AddHours(1), StartPosition.BeforeOrAtStartTime);
            // Reading stops where the second media type begins, so only frames 0 to 99 come back,
            // followed by EndedUnexpectedly.
            Assert.Equal(Enumerable.Range(0, 100), VideoIndexes(frames));
            Assert.Equal(EndOfStreamDescription.EndedUnexpectedly, Description(frames.Last()));
        }

        [Fact]
        public void MetadataSplitterWritesMetadataFilesThatReadBackAcrossTheSplitWithoutRepeats()
        {
            var recordings = new FolderRecordings(folder);
            var media = new Collector();
            var splitter = new MetadataSplitter(media, new MetadataFileWriter(recordings));
            splitter.Start();
            for (var i = 0; i < 6; i++)
            {
                if (i == 3)
                {
                    // Renewing before event 3 puts events 0 to 2 in file 1 and events 3 to 5 in
                    // file 2.
                    recordings.RequestRenewal();
                }

                splitter.Write(new MediaFrame(MajorFormat.Metadata, false, false, T0.AddSeconds(i), Encoding.UTF8.GetBytes("<event " + i + "/>")));
                splitter.Write(new MediaFrame(MajorFormat.Video, true, false, T0.AddSeconds(i), new byte[1]));
            }

            splitter.Stop();
            // Video frames pass through the splitter to the collector, while metadata goes to the
            // file writer.
            Assert.Equal(6, media.Frames.Count(f => f.MajorFormat == MajorFormat.Video));

            using (var reader = new MetadataFileReader(recordings))
            {
                reader.SetTimeInterval(T0.AddSeconds(1), T0.AddHours(1));
                reader.Start();
                var frames = ReadAll(reader, max: 20);
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }.Select(i => "<event " + i + "/>"), frames.Take(5).Select(f => Encoding.UTF8.GetString(f.GetData())));
                Assert.Equal(MajorFormat.EndOfStream, frames.Last().MajorFormat);
                // Events 1 to 5 plus EndOfStream make 6 frames across both files, with none read
                // twice. After EndOfStream, Read returns null.
                Assert.Equal(6, frames.Count);
                Assert.Null(reader.Read());
            }
        }

        [Fact]
        public void ExportsARecordingToTheFileWriterAndWritesItsPlaylist()
        {
            var recordings = Record();
            var asf = Path.Combine(folder, "export.asf");
            // Exports frames 37 to 87 in the TFW1 layout: media type first, then per sample its
            // stream number, time, offset and data.
            new AsfConverter(recordings, VideoTime(37), VideoTime(87), asf, false).Run();

            using (var file = new BinaryReader(File.OpenRead(asf)))
            {
                Assert.Equal("TFW1", Encoding.ASCII.GetString(file.ReadBytes(4)));
                Assert.Equal(MediaType.GetData(), file.ReadBytes(file.ReadInt32()));
                var samples = new List<Tuple<int, ulong, int>>();
                while (file.BaseStream.Position < file.BaseStream.Length)
                {
                    var stream = file.ReadInt32();
                    var time = file.ReadUInt64();
                    file.ReadUInt32();
                    samples.Add(Tuple.Create(stream, time, file.ReadBytes(file.ReadInt32()).Length));
                }

                // The first sample is the 5-byte configuration frame on stream 1 at time 0.
                Assert.Equal(Tuple.Create(1, 0UL, 5), samples[0]);
                var video = samples.Where(s => s.Item1 == 1 && s.Item3 != 5).ToList();
                // Export starts at key frame 30 and rebases times to zero: 58 video frames at 0,
                // 40, … 2280 ms, in 100 ns ticks.
                Assert.Equal(Enumerable.Range(0, 58).Select(i => (ulong)TimeSpan.FromMilliseconds(40 * i).Ticks), video.Select(s => s.Item2));
                // Stream 2 carries the 57 audio frames counted in the first test for the same
                // interval.
                Assert.Equal(57, samples.Count(s => s.Item1 == 2));
            }

            var playlist = new MemoryStream();
            AsfPlaylist.CreatePlaylist(playlist, Path.Combine(folder, "export.asx"), new[] { asf }, true);
            // The UTF-8 output can start with a byte order mark, which XElement.Parse would
            // reject, so it is trimmed first.
            var asx = XElement.Parse(Encoding.UTF8.GetString(playlist.ToArray()).TrimStart('\uFEFF'));
            Assert.Equal("export", asx.Element("TITLE").Value);
            // The title is the playlist name without extension, and the entry refers to the media
            // file by its name alone.
            Assert.Equal("export.asf", asx.Element("ENTRY").Element("REF").Attribute("HREF").Value);
        }

        [Fact]
        public void LimitersDropFramesOverTheirLimitsAndStatusFramesTellIt()
        {
            var recordings = Record();
            // Five frames per second against 25 recorded must drop frames.
            var frameRateLimiter = new MediaFrameRateLimiter { Limit = 5 };
            AssertDroppedUntilSyncPoints(VideoIndexes(Read(recordings, T0, VideoTime(99), StartPosition.BeforeOrAtStartTime, frameRateLimiter: frameRateLimiter)));
            Assert.True(frameRateLimiter.IsFrameRateLimited);

            var dataRateLimiter = new MediaFrameDataRateLimiter { Limit = 3000 };
            var dataRateLimited = Read(recordings, T0, VideoTime(99), StartPosition.BeforeOrAtStartTime, dataRateLimiter);
            AssertDroppedUntilSyncPoints(VideoIndexes(dataRateLimited));
            Assert.True(dataRateLimiter.IsDataRateLimited);

            var output = new Collector();
            var statusFrameWriter = new StatusFrameWriter(dataRateLimiter) { Output = output };
            statusFrameWriter.Start();
            // The first 20 frames of the limited read pass through the status writer.
            dataRateLimited.Take(20).ToList().ForEach(statusFrameWriter.Write);
            statusFrameWriter.Stop();
            // The test expects two status frames added to the 20: one at index 10 reporting data
            // rate limiting, and one last.
            Assert.Equal(22, output.Frames.Count);
            Assert.True(((StatusFrame)output.Frames[10]).IsDataRateLimited);
            Assert.IsType<StatusFrame>(output.Frames[21]);
        }

        /// <summary>
        /// Fewer frames than recorded, every key frame kept, and after a dropped frame nothing
        /// until the next key frame.
        /// </summary>
        private static void AssertDroppedUntilSyncPoints(int[] video)
        {
            // Fewer than the 100 recorded but more than the 10 key frames.
            Assert.InRange(video.Length, 11, 60);
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 10), video.Where(i => i % 10 == 0));
            // A kept delta frame must follow a kept frame, so a drop removes everything up to the
            // next key frame.
            Assert.All(video.Where(i => i % 10 != 0), i => Assert.Contains(i - 1, video));
        }

        /// <summary>
        /// Write filter that keeps every frame in order. Start, Stop and Flush do nothing, so tests
        /// can inspect exactly what reached it.
        /// </summary>
        private class Collector : IFlushableMediaFrameWriteFilter
        {
            public List<MediaFrame> Frames { get; } = new List<MediaFrame>();

            public void Start()
            {
            }

            public void Stop()
            {
            }

            public void Flush()
            {
            }

            public void Write(MediaFrame mediaFrame) => Frames.Add(mediaFrame);
        }
    }
}
