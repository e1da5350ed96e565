/*
 * Drives the media filters one at a time by writing frames built here into them and collecting
 * what they pass on. It also drives MediaFrameFilterThread from a queue-backed source. Every frame
 * time is an offset from the fixed UTC instant T0, and each assertion reads times back as whole
 * milliseconds after T0. RunFrameThread starts a thread, waits for its Stopped event and checks
 * that any ErrorOccurred came first. FrameSource records the streaming calls it receives, and
 * FailingFilter throws on video, so the tests can see where an error travels and which shutdown
 * call the source gets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Telvonex.MediaStreaming;
using Xunit;

namespace Tests.MediaStreaming
{
    /// <summary>
    /// The rules of the filters that the engine's and AcsCore's chains rest on, and the frame
    /// thread that AsfConverter runs over recordings.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// Frames are stamped T0 plus n milliseconds; (StartTime - T0).TotalMilliseconds recovers n
        /// in the assertions.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void MediaFrameThreadPassesFramesUpToEndOfStreamThenClosesSourceAndOutput()
        {
            // A video frame is queued after the end-of-stream frame, and the test expects it never
            // to reach the output.
            var source = new FrameSource(MediaType(VideoEncoding.H264, AudioEncoding.None), Video(0, true), MediaFrame.CreateEndOfStreamFrame(EndOfStreamDescription.TimeIntervalEnded), Video(1, false));
            var output = new FrameCollector();

            var error = RunFrameThread(source, output);

            Assert.Null(error);
            // Expected frames: media type, the sync video at 0 ms, then end of stream; Video(1,
            // false) stays unread.
            Assert.Equal(new[] { MajorFormat.MediaType, MajorFormat.Video, MajorFormat.EndOfStream }, output.Frames.Select(frame => frame.MajorFormat).ToArray());
            Assert.Equal(EndOfStreamDescription.TimeIntervalEnded, output.Frames[2].EndOfStreamDescription);
            // The output must have been started once and stopped once.
            Assert.Equal(new[] { 1, 1 }, new[] { output.Starts, output.Stops });
            // After a normal end of stream the source gets EndStreaming and no AbortStreaming.
            Assert.Equal("Start EndStreaming", source.Calls);
        }

        [Fact]
        public void MediaFrameThreadReportsAnOutputErrorBeforeStoppedAndAbortsTheSource()
        {
            // The media type frame passes FailingFilter; the video frame after it makes the output
            // throw.
            var source = new FrameSource(MediaType(VideoEncoding.H264, AudioEncoding.None), Video(0, true));
            var output = new FailingFilter();

            var error = RunFrameThread(source, output);

            Assert.IsType<MediaException>(error);
            // When the output fails, the source gets AbortStreaming instead of EndStreaming, and
            // the failed output is still stopped.
            Assert.Equal("Start AbortStreaming", source.Calls);
            Assert.True(output.Stopped);
        }

        [Fact]
        public void InterleaverPutsVideoAndAudioInTimeOrderAndFlushesOnStop()
        {
            var output = new FrameCollector();
            var interleaver = new MediaFrameInterleaver { Output = output };
            interleaver.Start();
            // Audio at 20 and 40 ms is written after video at 100 ms, so the interleaver has to
            // hold the video until the audio has passed it.
            foreach (var frame in new[] { MediaType(VideoEncoding.H264, AudioEncoding.G711), Video(0, true), Video(100, false), Audio(20), Audio(40), Audio(120), Video(200, false) })
            {
                interleaver.Write(frame);
            }

            // Stop has to flush what is still held; here the video at 200 ms, which follows audio
            // at 120 ms.
            interleaver.Stop();

            // Skip(1) drops the media type frame that comes first. The expected merged order is 0,
            // 20, 40, 100, 120, 200.
            Assert.Equal(new[] { 0, 20, 40, 100, 120, 200 }, output.Frames.Skip(1).Select(frame => (int)(frame.StartTime - T0).TotalMilliseconds));
        }

        [Fact]
        public void VerifierAcceptsOnlyTheAskedVideoAndAudio()
        {
            // Builds a fresh verifier for one asked video encoding and a set of asked audio
            // encodings, starts it, writes one media type frame and returns what that write
            // throws, or null.
            Func<VideoEncoding, AudioEncoding[], MediaFrame, Exception> verify = (video, audio, frame) =>
            {
                var verifier = new MediaFormatVerifier(video, audio) { Output = new FrameCollector() };
                verifier.Start();
                return Record.Exception(() => verifier.Write(frame));
            };

            // An Mjpeg verifier takes a Jpeg media type, and audio-only is accepted when no video
            // is asked.
            Assert.Null(verify(VideoEncoding.Mjpeg, new[] { AudioEncoding.None }, MediaType(VideoEncoding.Jpeg, AudioEncoding.None)));
            Assert.Null(verify(VideoEncoding.None, new[] { AudioEncoding.G711 }, MediaType(VideoEncoding.None, AudioEncoding.G711)));
            // Refused: Jpeg where H264 is asked, video present where none is asked, and no audio
            // where Aac is asked.
            Assert.IsType<MediaException>(verify(VideoEncoding.H264, new[] { AudioEncoding.None }, MediaType(VideoEncoding.Jpeg, AudioEncoding.None)));
            Assert.IsType<MediaException>(verify(VideoEncoding.None, new[] { AudioEncoding.G711 }, MediaType(VideoEncoding.H264, AudioEncoding.G711)));
            Assert.IsType<MediaException>(verify(VideoEncoding.H264, new[] { AudioEncoding.Aac }, MediaType(VideoEncoding.H264, AudioEncoding.None)));
        }

        [Fact]
        public void SyncPointFiltersDropUndecodableVideo()
        {
            var output = new FrameCollector();
            // The frames go through NonSyncPointLimiter(2), then InitialVideoSyncPointFilter, then
            // the collector.
            var chain = new NonSyncPointLimiter(2) { Output = new InitialVideoSyncPointFilter { Output = output } };
            chain.Start();
            foreach (var frame in new[] { Video(0, false), Audio(10), Video(100, true), Video(200, false), Video(300, false), Video(400, false), Video(500, true) })
            {
                chain.Write(frame);
            }

            // Trace: video 0 is dropped because no sync point has come yet; audio 10 passes; sync
            // 100 passes; 200 and 300 pass as the two non-sync frames after it; 400 is dropped
            // once that count of 2 is reached; sync 500 passes.
            Assert.Equal(new[] { 10, 100, 200, 300, 500 }, output.Frames.Select(frame => (int)(frame.StartTime - T0).TotalMilliseconds));
        }

        [Fact]
        public void AsynchronousBufferDeliversInOrderAndRethrowsTheOutputsError()
        {
            var output = new FrameCollector();
            var buffer = new AsynchronousFrameBuffer(2) { Output = output };
            buffer.Start();
            for (var i = 0; i < 20; i++)
            {
                buffer.Write(Video(i, i == 0));
            }

            // The assertion runs right after Stop, so Stop has to return only after every written
            // frame reached the output.
            buffer.Stop();
            Assert.Equal(Enumerable.Range(0, 20), output.Frames.Select(frame => (int)(frame.StartTime - T0).TotalMilliseconds));

            var failing = new AsynchronousFrameBuffer(2) { Output = new FailingFilter() };
            failing.Start();
            failing.Write(Video(0, true));
            // The failure happens on the buffer's own thread and only shows up on a later Write.
            // Up to 99 writes with 5 ms pauses give it time to surface as MediaException.
            Assert.Throws<MediaException>(() =>
            {
                for (var i = 1; i < 100; i++)
                {
                    failing.Write(Video(i, false));
                    Thread.Sleep(5);
                }
            });
        }

        [Fact]
        public void MediaTypeByteFormReadsBackAndComparesByContent()
        {
            var frame = MediaType(VideoEncoding.H264, AudioEncoding.Aac);
            // Round trip: the frame's bytes are parsed back into a TelvonexMediaTypeArray.
            var read = TelvonexMediaTypeArray.Parse(frame.GetData());

            Assert.Equal(new object[] { VideoEncoding.H264, 640, 480, AudioEncoding.Aac }, new object[] { read.VideoMediaType.VideoEncoding, read.VideoMediaType.Width, read.VideoMediaType.Height, read.AudioMediaType.AudioEncoding });
            // HasSameContent compares the data, so a plain MediaFrame built around the
            // re-serialized array matches. A frame without the audio entry does not match.
            Assert.True(frame.HasSameContent(new MediaFrame(MajorFormat.MediaType, false, false, T0, new MediaTypeFrame(read).GetData())));
            Assert.False(frame.HasSameContent(MediaType(VideoEncoding.H264, AudioEncoding.None)));
            // A six-byte prefix of the data has to be refused with MediaException.
            Assert.Throws<MediaException>(() => TelvonexMediaTypeArray.Parse(frame.GetData().Take(6).ToArray()));
        }

        private static MediaTypeFrame MediaType(VideoEncoding video, AudioEncoding audio)
        {
            // An encoding of None gives a null entry, so a stream without video or audio can be
            // described; video is always 640x480.
            return new MediaTypeFrame(new TelvonexMediaTypeArray(
                video == VideoEncoding.None ? null : new TelvonexMediaType(video, 640, 480),
                audio == AudioEncoding.None ? null : new TelvonexMediaType(audio)));
        }

        /// <summary>
        /// Video frames carry 10 zero bytes and the given sync flag; audio frames are always sync
        /// points with 160 bytes.
        /// </summary>
        private static MediaFrame Video(int milliseconds, bool sync) => new MediaFrame(MajorFormat.Video, sync, false, T0.AddMilliseconds(milliseconds), new byte[10]);

        private static MediaFrame Audio(int milliseconds) => new MediaFrame(MajorFormat.Audio, true, false, T0.AddMilliseconds(milliseconds), new byte[160]);

        private static Exception RunFrameThread(FrameSource source, IMediaFrameWriteFilter output)
        {
            Exception error = null;
            var order = new List<string>();
            // The one FrameSource serves as Source, which gets the Start, end and abort calls, and
            // as Input, which is read.
            var thread = new MediaFrameFilterThread(ThreadPriority.Normal) { Source = source, Input = source, Output = output, ThreadName = "Test" };
            using (var stopped = new ManualResetEventSlim())
            {
                thread.ErrorOccurred += (sender, e) => { error = e.Error; order.Add("error"); };
                thread.Stopped += (sender, e) => { order.Add("stopped"); stopped.Set(); };
                thread.Start();
                // Fails the test if the thread has not raised Stopped within 5 seconds.
                Assert.True(stopped.Wait(5000));
            }

            // The events must come as either stopped alone, or error and then stopped.
            Assert.Equal(error == null ? new[] { "stopped" } : new[] { "error", "stopped" }, order);
            return error;
        }

        private sealed class FrameSource : ISourceFilter, IMediaFrameReadFilter
        {
            private readonly Queue<MediaFrame> frames;

            public FrameSource(params MediaFrame[] frames)
            {
                this.frames = new Queue<MediaFrame>(frames);
            }

            public string Calls { get; private set; } = string.Empty;

            /// <summary>
            /// Trim keeps the first entry free of a leading space, so a normal run records exactly
            /// "Start EndStreaming".
            /// </summary>
            public void Start() => Calls = (Calls + " Start").Trim();

            public void EndStreaming() => Calls += " EndStreaming";

            public void AbortStreaming() => Calls += " AbortStreaming";

            public void Dispose()
            {
            }

            /// <summary>
            /// Hands out the queued frames in order, then null once all are read.
            /// </summary>
            public MediaFrame Read() => frames.Count > 0 ? frames.Dequeue() : null;
        }

        private sealed class FailingFilter : IMediaFrameWriteFilter
        {
            public bool Stopped { get; private set; }

            public void Start()
            {
            }

            public void Stop() => Stopped = true;

            public void Write(MediaFrame mediaFrame)
            {
                // Only video throws, so the leading media type frame passes and the error comes
                // from the first video frame.
                if (mediaFrame.MajorFormat == MajorFormat.Video)
                {
                    throw new MediaException("Cannot write.");
                }
            }
        }
    }
}
