/*
 * Checks each MediaType frame of a stream against the profile in MediaProfileInfo, then passes
 * every frame on to the next filter. A stream with no video, or with an encoding other than the
 * expected one, raises MediaException and that frame goes no further. A resolution mismatch is
 * only logged as a warning, and all other frames pass through unchecked.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;
using Server.Streaming.MediaStreamingClient;
using CA.Core.Text;
using VideoEncoding = Server.Streaming.MediaStreamingClient.VideoEncoding;

namespace AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain.Filters
{
    using AcsCtt.Core.Tests.Private.Streaming.MediaProfile;

    internal class StreamContentVerifier : IMediaFrameWriteFilter
    {
        private readonly ILog log = Telvonex.Core.Logging.Log.Create();
        private readonly MediaProfileInfo mediaProfileInfo;
        private IMediaFrameWriteFilter output;

        public StreamContentVerifier(MediaProfileInfo mediaProfileInfo)
        {
            this.mediaProfileInfo = mediaProfileInfo;
        }

        public IMediaFrameWriteFilter Output
        {
            set
            {
                Asserter.Requires(output == null);
                output = value;
            }
        }

        public void Start()
        {
            log.Debug("Start");
            Asserter.Requires(output != null);
            output.Start();
        }

        public void Stop()
        {
            log.Debug("Stop");
            output.Stop();
        }

        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame);
            log.Trace("Write {0}", mediaFrame);

            if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                // The frame's own video flag is checked before parsing, so a stream without video
                // fails before its data is read.
                if (!((MediaTypeFrame)mediaFrame).ContainsVideo)
                {
                    throw new MediaException("Stream contains no video.");
                }

                // The frame data is parsed once and the resulting video media type is used by both
                // checks.
                var videoType = TelvonexMediaTypeArray.Parse(mediaFrame.GetData()).VideoMediaType;
                ThrowIfWrongEncoding(videoType);
                LogIfWrongResolution(videoType);
            }

            output.Write(mediaFrame);
        }

        private void ThrowIfWrongEncoding(TelvonexMediaType videoType)
        {
            // The mapping itself throws for None, Undefined or unlisted values, so an encoding
            // that cannot be named also fails here.
            VideoEncoding actual = ToAcsEncoding(videoType.VideoEncoding);
            VideoEncoding expected = this.mediaProfileInfo.Profile.Encoding;
            if (actual != expected)
            {
                throw new MediaException(Txt.I($"Expected {expected}, but received {actual} instead."));
            }
        }

        private void LogIfWrongResolution(TelvonexMediaType videoType)
        {
            var resolution = this.mediaProfileInfo.Profile.VideoProfile.Resolution;
            var pixels = this.mediaProfileInfo.Profile.VideoProfile.Resolution.GetTotalNumberPixels();
            // Only total pixel counts are compared. Expected 1920x1080 gives 2,073,600, so a
            // stream reporting 1080x1920 passes, while 1280x720 (921,600) logs a warning.
            if (videoType.Width * videoType.Height != (int)pixels)
            {
                string actual = Txt.I($"{videoType.Width}x{videoType.Height}");
                Log.Warn(Txt.I($"Expected {resolution}, but received {actual} instead."));
            }
        }

        /// <summary>
        /// Translates the streaming library's encoding into the enum the profiles use; Jpeg maps to
        /// Mjpeg.
        /// </summary>
        private static VideoEncoding ToAcsEncoding(Telvonex.MediaStreaming.VideoEncoding encoding)
        {
            switch (encoding)
            {
                case Telvonex.MediaStreaming.VideoEncoding.None:
                    throw new MediaException(Txt.I($"Video encoding is defined as '{nameof(Telvonex.MediaStreaming.VideoEncoding.None)}'"));

                case Telvonex.MediaStreaming.VideoEncoding.Undefined:
                    throw new MediaException("Video encoding is unknown.");

                case Telvonex.MediaStreaming.VideoEncoding.Jpeg:
                    return VideoEncoding.Mjpeg;

                case Telvonex.MediaStreaming.VideoEncoding.Mpeg4:
                    return VideoEncoding.Mpeg4;

                case Telvonex.MediaStreaming.VideoEncoding.H264:
                    return VideoEncoding.H264;

                // An unlisted value fails through an assertion instead of a MediaException.
                default:
                    throw Asserter.FailException("Unknown enum value encoding.");
            }
        }
    }
}
