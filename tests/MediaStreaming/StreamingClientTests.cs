/*
 * Streams frames over loopback from a StandIn server on port 15130, which StandInFixture shares
 * across the class. The tests check media type, configuration, frame kinds, sync flags, timing and
 * whether pictures decode. StreamRtsp sets up a ByteFilterThread as an RTSP-over-HTTP client
 * feeding InitialVideoSyncPointFilter and a FrameCollector. The M-JPEG test connects connector,
 * multipart parser and JPEG parser by hand. Both go through Run, which streams for a set time or
 * until the thread stops by itself, stops it, and requires the collector to have been stopped as
 * often as started.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Telvonex.MediaStreaming;
using Telvonex.MediaStreaming.HttpMjpegClient;
using Telvonex.MediaStreaming.RtspClient;
using Telvonex.MediaStreaming.RtspClient.HttpConnection;
using Tests.Net;
using Xunit;

namespace Tests.MediaStreaming
{
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// Has to match the port in StreamingClientTests.Host.
        /// </summary>
        public const int Port = 15130;

        /// <summary>
        /// xunit creates the fixture once for the class, so one server serves every test and is
        /// disposed after the last one.
        /// </summary>
        private readonly StandIn standIn = new StandIn("127.0.0.1", Port, "admin", "secret");

        public void Dispose()
        {
            standIn.Dispose();
        }
    }

    /// <summary>
    /// Streams from the camera stand-in the way the engine and AcsCore wire the clients: a
    /// ByteFilterThread made an RTSP-over-HTTP client by HttpRtspClientInitializer, or given the
    /// M-JPEG connector and parsers, into a filter that collects the frames.
    /// </summary>
    public class StreamingClientTests : IClassFixture<StandInFixture>
    {
        /// <summary>
        /// The fixture's address and port; the clients connect here while the fixture's server is
        /// running.
        /// </summary>
        private const string Host = "127.0.0.1:15130";

        [Fact]
        public void H264StreamGivesItsMediaTypeThenKeyFramesEveryGovLength()
        {
            // Asks for H.264 at 1920x1080 and 10 fps with audio, and streams for 2.5 seconds.
            var result = StreamRtsp("videocodec=h264&resolution=1920x1080&fps=10&audio=1", "secret", TimeSpan.FromSeconds(2.5));

            Assert.Null(result.Error);
            var mediaType = TelvonexMediaTypeArray.Parse(result.Frames[0].GetData());
            Assert.Equal(MajorFormat.MediaType, result.Frames[0].MajorFormat);
            Assert.Equal(VideoEncoding.H264, mediaType.VideoMediaType.VideoEncoding);
            Assert.Equal(1920, mediaType.VideoMediaType.Width);
            Assert.Equal(1080, mediaType.VideoMediaType.Height);
            Assert.Equal(AudioEncoding.G711, mediaType.AudioMediaType.AudioEncoding);
            Assert.Equal(MajorFormat.Configuration, result.Frames[1].MajorFormat);
            // The configuration frame starts with the 0,0,0,1 start code and then 0x67, an H.264
            // NAL header of type 7 (SPS).
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67 }, result.Frames[1].GetData().Take(5));

            // The stand-in sends an IDR picture (after SPS and PPS in a STAP-A, itself in FU-A
            // fragments at this size) every 10 frames at 10 fps.
            var video = result.Frames.Where(frame => frame.MajorFormat == MajorFormat.Video).ToList();
            // At 10 fps, 2.5 s would give about 25 frames; at least 15 leaves room for connection
            // setup.
            Assert.True(video.Count >= 15, video.Count + " video frames");
            // The sync flag must be true at indices 0, 10, 20 and false elsewhere. Index 0 can be
            // a sync point because InitialVideoSyncPointFilter drops any video before the first
            // one.
            Assert.Equal(video.Select((frame, i) => i % 10 == 0), video.Select(frame => frame.IsSyncPoint));
            // Skips the four-byte start code and takes the low five bits of the NAL header: 7 is
            // SPS, 5 is an IDR slice.
            Assert.Contains(video[0].GetData().Skip(4).First() & 0x1F, new[] { 7, 5 });
            AssertTimesFollow(video, TimeSpan.FromMilliseconds(100));
            var audio = result.Frames.Where(frame => frame.MajorFormat == MajorFormat.Audio).ToList();
            // G.711 at 8000 one-byte samples per second gives 160 bytes and 50 frames per second
            // at 20 ms each.
            Assert.True(audio.Count >= 50, audio.Count + " audio frames");
            Assert.All(audio, frame => Assert.Equal(160, frame.GetData().Length));
            AssertTimesFollow(audio, TimeSpan.FromMilliseconds(20));
        }

        [Theory]
        [InlineData("")]
        [InlineData("&compression=50")]
        public void JpegStreamGivesPicturesThatDecodeAtTheAskedSize(string compression)
        {
            // Without compression the stand-in sends its quantization tables in band (Q 255);
            // with it the client makes them from Q.
            var result = StreamRtsp("videocodec=jpeg&resolution=1280x720&fps=10" + compression, "secret", TimeSpan.FromSeconds(1.5));

            Assert.Null(result.Error);
            var mediaType = TelvonexMediaTypeArray.Parse(result.Frames[0].GetData());
            Assert.Equal(VideoEncoding.Jpeg, mediaType.VideoMediaType.VideoEncoding);
            Assert.Equal(1280, mediaType.VideoMediaType.Width);
            Assert.Null(mediaType.AudioMediaType);
            // Only video was asked, so everything after the media type frame is a picture.
            var video = result.Frames.Skip(1).ToList();
            Assert.True(video.Count >= 8, video.Count + " frames");
            // Every JPEG picture stands alone, so each must be a complete sync point.
            Assert.All(video, frame => Assert.True(frame.MajorFormat == MajorFormat.Video && frame.IsSyncPoint && !frame.IsIncomplete));
            AssertDecodes(video[0], 1280, 720);
        }

        [Fact]
        public void MjpegStreamGivesJpegFrames()
        {
            // Plain HTTP multipart M-JPEG with no RTSP, at 320x240 and 10 fps.
            var thread = new ByteFilterThread(ThreadPriority.AboveNormal);
            var connector = new MjpegCameraConnector(new MjpegCameraConnectorParameters(
                new Uri("http://" + Host + "/telvonex-cgi/mjpg/video.cgi?camera=1&resolution=320x240&fps=10"),
                new NetworkCredential("admin", "secret"),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(5),
                "Tests"));
            // The multipart parser splits the HTTP body into parts, and JpegFrameParser turns each
            // part into a frame.
            var parser = new MjpegMultipartParser { Output = new JpegFrameParser(TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(100)) };
            thread.Source = connector;
            thread.Input = connector;
            thread.Output = parser;
            var collector = new FrameCollector();
            ((JpegFrameParser)parser.Output).Output = collector;

            var result = Run(thread, collector, TimeSpan.FromSeconds(1.5));

            Assert.Null(result.Error);
            var mediaType = TelvonexMediaTypeArray.Parse(result.Frames[0].GetData());
            Assert.Equal(VideoEncoding.Jpeg, mediaType.VideoMediaType.VideoEncoding);
            Assert.Equal(240, mediaType.VideoMediaType.Height);
            var video = result.Frames.Skip(1).ToList();
            Assert.True(video.Count >= 8, video.Count + " frames");
            Assert.All(video, frame => Assert.True(frame.MajorFormat == MajorFormat.Video && frame.IsSyncPoint));
            AssertTimesFollow(video, TimeSpan.FromMilliseconds(100));
            AssertDecodes(video[0], 320, 240);
        }

        [Fact]
        public void WrongPasswordEndsTheStreamWithAMediaException()
        {
            // The 5 seconds are only an upper bound: the refused login ends the stream early, and
            // Run returns on Stopped.
            var result = StreamRtsp("videocodec=h264", "wrong", TimeSpan.FromSeconds(5));

            Assert.IsType<MediaException>(result.Error);
            Assert.Contains("401", result.Error.Message);
            // No frames came and the collector was never started, so the 401 arrives before the
            // chain starts.
            Assert.Empty(result.Frames);
            Assert.Equal(0, result.Collector.Starts);
        }

        private static RunResult StreamRtsp(string query, string password, TimeSpan duration)
        {
            var thread = new ByteFilterThread(ThreadPriority.AboveNormal) { ThreadName = "Test" };
            var collector = new FrameCollector();
            var configuration = new HttpRtspClientConfiguration(
                new RtspClientSessionParameters(new Uri("rtsp://" + Host + "/telvonex-media/media.amp?" + query), "Tests"),
                new HttpConnectionConfiguration(new Uri("http://" + Host + "/telvonex-media/media.amp"), new NetworkCredential("admin", password), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1), "Tests"),
                ClockDriftSettings.Inactive,
                2500);
            // Fills in the thread's source, input and output, and puts InitialVideoSyncPointFilter
            // in front of the collector.
            HttpRtspClientInitializer.InitializeHttpRtspClient(thread, new InitialVideoSyncPointFilter { Output = collector }, configuration);
            return Run(thread, collector, duration);
        }

        private static RunResult Run(IFilterThread thread, FrameCollector collector, TimeSpan duration)
        {
            var result = new RunResult { Collector = collector };
            using (var stopped = new ManualResetEventSlim())
            {
                thread.ErrorOccurred += (sender, e) => result.Error = e.Error;
                thread.Stopped += (sender, e) => stopped.Set();
                thread.Start();
                // Returns early when the stream ends by itself, as on a refused login, and
                // otherwise after the duration.
                stopped.Wait(duration);
                // Stop must lead to Stopped, which the next line checks.
                thread.Stop();
                Assert.True(stopped.IsSet);
            }

            // Start and Stop must balance: 1 and 1 after a normal run, 0 and 0 when the login is
            // refused.
            Assert.Equal(collector.Starts, collector.Stops);
            result.Frames = collector.Frames;
            return result;
        }

        private static void AssertTimesFollow(List<MediaFrame> frames, TimeSpan interval)
        {
            Assert.All(frames, frame => Assert.Equal(DateTimeKind.Utc, frame.StartTime.Kind));
            // After Skip(1), i indexes the previous frame, so this requires strictly increasing
            // start times.
            Assert.All(frames.Skip(1).Select((frame, i) => frame.StartTime > frames[i].StartTime), Assert.True);
            // Mean spacing is the span over count-1; for example, 25 video frames over 2400 ms
            // gives 100 ms. That lies within the allowed 70 to 130 ms.
            var mean = (frames.Last().StartTime - frames[0].StartTime).TotalMilliseconds / (frames.Count - 1);
            Assert.InRange(mean, interval.TotalMilliseconds * 0.7, interval.TotalMilliseconds * 1.3);
        }

        private static void AssertDecodes(MediaFrame frame, int width, int height)
        {
            // Image.FromStream has to decode the frame bytes as a whole image; a broken JPEG
            // throws here.
            using (var image = Image.FromStream(new MemoryStream(frame.GetData())))
            {
                Assert.Equal(width, image.Width);
                Assert.Equal(height, image.Height);
            }
        }

        private sealed class RunResult
        {
            public List<MediaFrame> Frames { get; set; }

            public Exception Error { get; set; }

            public FrameCollector Collector { get; set; }
        }
    }

    internal sealed class FrameCollector : IMediaFrameWriteFilter
    {
        private readonly List<MediaFrame> frames = new List<MediaFrame>();

        public int Starts { get; private set; }

        public int Stops { get; private set; }

        public List<MediaFrame> Frames
        {
            get
            {
                lock (frames)
                {
                    // Returns a copy taken under the lock, so the test can enumerate it while the
                    // filter thread keeps calling Write.
                    return frames.ToList();
                }
            }
        }

        public void Start() => Starts++;

        public void Stop() => Stops++;

        public void Write(MediaFrame mediaFrame)
        {
            lock (frames)
            {
                frames.Add(mediaFrame);
            }
        }
    }
}
