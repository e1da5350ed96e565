/*
 * Runs VapixFilterThreadCreator threads against StandIn, which the class fixture starts once for
 * all tests in the class. Each stream test builds a thread through Run, collects what reaches the
 * write filter until the thread stops or a timeout passes, then checks the media type frame and
 * the frames after it. AssertStream and AssertVideo hold the checks the stream tests share. The
 * last test checks the URL builders' strings directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using AcsCore.VapixMediaStreaming;
using Telvonex.MediaStreaming;
using Tests.MediaStreaming;
using Tests.Net;
using Xunit;

namespace Tests.AcsCore
{
    /// <summary>
    /// xUnit builds one fixture per test class and disposes it after the class's last test, so
    /// StandIn listens throughout.
    /// </summary>
    public sealed class VapixStandInFixture : IDisposable
    {
        /// <summary>
        /// The port also appears literally in the expected MJPEG URLs below, so changing it means
        /// changing them too.
        /// </summary>
        public const int Port = 15905;

        private readonly StandIn standIn = new StandIn("127.0.0.1", Port, "admin", "secret");

        public void Dispose() => standIn.Dispose();
    }

    /// <summary>
    /// VapixFilterThreadCreator's threads against the camera stand-in, run the way a caller runs
    /// them: Start, collect what reaches the write filter, Stop.
    /// </summary>
    public class VapixStreamingTests : IClassFixture<VapixStandInFixture>
    {
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        private readonly VapixFilterThreadCreator creator = new VapixFilterThreadCreator("AcsCoreTests");

        /// <summary>
        /// The defaults match the credentials StandIn was started with. Tests pass a wrong password
        /// or a lower firmware generation to get failures.
        /// </summary>
        private static TelvonexCamera Camera(string password = "secret", int? firmwareGeneration = 5) =>
            new TelvonexCamera("127.0.0.1", 0, VapixStandInFixture.Port, firmwareGeneration, "admin", password, null);

        /// <summary>
        /// The last number is the target frame rate: 10 here gives fps=10 in the live URL, and 12.5
        /// in the URL test gives fps=13.
        /// </summary>
        private static VapixMediaStreamConfiguration Live(VideoEncoding encoding, string resolution, AudioRequest audio = AudioRequest.NoAudio) =>
            new VapixMediaStreamConfiguration(new VideoConfiguration(new VideoView(), new VideoEncodingConfiguration(encoding, resolution), 10), audio);

        private static List<MediaFrame> Run(Func<IMediaFrameWriteFilter, IFilterThread> create, out Exception error, double seconds = 1.5)
        {
            var collector = new FrameCollector();
            var thread = create(collector);
            Exception failure = null;
            using (var stopped = new ManualResetEventSlim())
            {
                // Handlers are attached before Start so that an error or stop raised at once is
                // not missed.
                thread.ErrorOccurred += (sender, e) => failure = e.Error;
                thread.Stopped += (sender, e) => stopped.Set();
                thread.Start();
                // The wait's result is ignored. A live stream keeps running until the timeout,
                // while a failing thread ends the wait early through Stopped.
                stopped.Wait(TimeSpan.FromSeconds(seconds));
                thread.Stop();
            }

            error = failure;
            return collector.Frames;
        }

        private static TelvonexMediaTypeArray AssertStream(List<MediaFrame> frames, Exception error, MajorFormat following)
        {
            Assert.Null(error);
            Assert.Equal(MajorFormat.MediaType, frames[0].MajorFormat);
            // At least three frames of the expected format must arrive in the wait. The message
            // shows the total count when that fails.
            Assert.True(frames.Count(f => f.MajorFormat == following) >= 3, frames.Count + " frames");
            return TelvonexMediaTypeArray.Parse(frames[0].GetData());
        }

        private static void AssertVideo(TelvonexMediaTypeArray mediaType, VideoEncoding encoding, int width, int height)
        {
            Assert.Equal(encoding, mediaType.VideoMediaType.VideoEncoding);
            Assert.Equal(width, mediaType.VideoMediaType.Width);
            Assert.Equal(height, mediaType.VideoMediaType.Height);
        }

        [Fact]
        public void LiveH264OverRtspInHttpStreamsItsMediaTypeThenFramesFromAKeyFrame()
        {
            Exception error;
            var frames = Run(output => creator.Create(output, Camera(), Live(VideoEncoding.H264, "800x450")), out error);
            AssertVideo(AssertStream(frames, error, MajorFormat.Video), VideoEncoding.H264, 800, 450);
            // The first video frame must be a sync point, and with NoAudio no audio frame may
            // appear.
            Assert.True(frames.First(f => f.MajorFormat == MajorFormat.Video).IsSyncPoint);
            Assert.DoesNotContain(frames, f => f.MajorFormat == MajorFormat.Audio);
        }

        [Fact]
        public void MjpegOverHttpStreamsJpegPictures()
        {
            Exception error;
            var frames = Run(output => creator.Create(output, Camera(), Live(VideoEncoding.Mjpeg, "640x360")), out error);
            // An Mjpeg request is reported with the Jpeg encoding, and every frame after the media
            // type starts with the JPEG start-of-image marker FF D8.
            AssertVideo(AssertStream(frames, error, MajorFormat.Video), VideoEncoding.Jpeg, 640, 360);
            Assert.All(frames.Skip(1), f => Assert.Equal(new byte[] { 0xFF, 0xD8 }, f.GetData().Take(2)));
        }

        [Fact]
        public void AudioOnlyStreamsAudioWithoutVideo()
        {
            Exception error;
            // No video configuration, with audio required. The media type is expected to have only
            // a G711 audio track.
            var frames = Run(output => creator.Create(output, Camera(), new VapixMediaStreamConfiguration(null, AudioRequest.AudioRequired), null, null), out error);
            var mediaType = AssertStream(frames, error, MajorFormat.Audio);
            Assert.Null(mediaType.VideoMediaType);
            Assert.Equal(AudioEncoding.G711, mediaType.AudioMediaType.AudioEncoding);
            Assert.DoesNotContain(frames, f => f.MajorFormat == MajorFormat.Video);
        }

        [Fact]
        public void MetadataStreamsTheCamerasEvents()
        {
            Exception error;
            // Two seconds are allowed, and the last frame's text must contain LogicalState.
            var frames = Run(output => creator.Create(output, Camera(), new ApplicationDataConfiguration(ApplicationDataFormat.Metadata)), out error, 2);
            AssertStream(frames, error, MajorFormat.Metadata);
            Assert.Contains("LogicalState", Encoding.UTF8.GetString(frames.Last().GetData()));
        }

        [Fact]
        public void EdgePlaybackStreamsTheRecordingFromTheGivenMediaTime()
        {
            Exception error;
            var frames = Run(output => creator.Create(output, Camera(), "20240501_120000_0001", T0), out error);
            AssertVideo(AssertStream(frames, error, MajorFormat.Video), VideoEncoding.Jpeg, 800, 600);
            var video = frames.Where(f => f.MajorFormat == MajorFormat.Video).ToList();
            // Playback times start at the requested media time, and the second frame is 100 ms
            // after the first.
            Assert.Equal(T0, video[0].StartTime);
            Assert.Equal(T0.AddMilliseconds(100), video[1].StartTime);
        }

        [Fact]
        public void WrongPasswordEndsTheThreadWithItsError()
        {
            Exception error;
            // A ten-second timeout gives the thread room to end by itself. It must end with a
            // MediaException and deliver no frame.
            var frames = Run(output => creator.Create(output, Camera("wrong"), Live(VideoEncoding.H264, "640x480")), out error, 10);
            Assert.IsAssignableFrom<MediaException>(error);
            Assert.Empty(frames);

            Run(output => creator.Create(output, Camera("wrong"), Live(VideoEncoding.Mjpeg, "640x480")), out error, 10);
            Assert.IsAssignableFrom<MediaException>(error);
        }

        [Fact]
        public void CreatorRefusesWhatItCannotStream()
        {
            var output = new FrameCollector();
            // A live request for Jpeg rather than Mjpeg is refused, as is a configuration with
            // neither video nor audio.
            Assert.Throws<ArgumentException>(() => creator.Create(output, Camera(), Live(VideoEncoding.Jpeg, "640x480")));
            Assert.Throws<ArgumentException>(() => creator.Create(output, Camera(), new VapixMediaStreamConfiguration(null, AudioRequest.NoAudio)));
        }

        [Fact]
        public void UrlBuildersPutTheConfigurationIntoTheQuery()
        {
            var h265 = new VapixMediaStreamConfiguration(new VideoConfiguration(new VideoView(1), new VideoEncodingConfiguration(VideoEncoding.H265, "1280x720", 30), 12.5), AudioRequest.AudioRequired);
            // View 1 becomes camera=2 and 12.5 fps is rounded to 13. Compression and audio are
            // added, while the same builder refuses H264 at firmware generation 4.
            Assert.Equal("rtsp://127.0.0.1/telvonex-media/media.amp?camera=2&videocodec=h265&fps=13&resolution=1280x720&compression=30&audio=1", VapixRtspUrlBuilder.GetLiveUrl(h265, Camera()).ToString());
            Assert.Equal("rtsp://127.0.0.1/telvonex-media/media.amp?camera=1&videocodec=jpeg&fps=10&resolution=640x480&audio=0", VapixRtspUrlBuilder.GetLiveUrl(Live(VideoEncoding.Mjpeg, "640x480"), Camera()).ToString());
            Assert.Throws<MediaException>(() => VapixRtspUrlBuilder.GetLiveUrl(Live(VideoEncoding.H264, "640x480"), Camera(firmwareGeneration: 4)));
            // The extra string given to the metadata configuration is appended as is to the end of
            // the query.
            Assert.Equal("rtsp://127.0.0.1/telvonex-media/media.amp?video=0&audio=0&metadata=1&event=on&eventtopic=onvif:Device", VapixRtspUrlBuilder.GetMetadataUrl(new ApplicationDataConfiguration(ApplicationDataFormat.Metadata, "eventtopic=onvif:Device"), Camera()).ToString());

            var mjpeg = new VideoConfiguration(new VideoView(), new VideoEncodingConfiguration(VideoEncoding.Mjpeg, "320x240"), VideoConfiguration.MaxTargetFrameRate);
            // With the maximum target rate, generation 2 asks for req_fps=1000 with showlength=1,
            // while generation 5 asks for fps=0.
            Assert.Equal("http://127.0.0.1:15905/telvonex-cgi/mjpg/video.cgi?camera=1&req_fps=1000&resolution=320x240&showlength=1", VapixMjpegUrlBuilder.GetUrl(Camera(firmwareGeneration: 2), mjpeg).ToString());
            Assert.Equal("http://127.0.0.1:15905/telvonex-cgi/mjpg/video.cgi?camera=1&fps=0&resolution=320x240", VapixMjpegUrlBuilder.GetUrl(Camera(), mjpeg).ToString());
            Assert.Equal("http://127.0.0.1:15905/telvonex-cgi/mjpg/video.cgi?camera=1", VapixMjpegUrlBuilder.GetUrl(Camera(), new VapixMediaStreamConfiguration("quality").VideoConfiguration).ToString());
        }
    }
}
