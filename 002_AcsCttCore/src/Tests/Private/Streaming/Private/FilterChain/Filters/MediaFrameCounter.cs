/*
 * Passes every frame unchanged to the next filter while counting audio and video frames, so a test
 * can read how many of each arrived. Other formats are forwarded without being counted. Output
 * must be set exactly once, before Start, and Start zeroes both counts.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCtt.Core.Tests.Private.Streaming.Private.FilterChain.Filters
{
    internal class MediaFrameCounter : IMediaFrameWriteFilter
    {
        private readonly ILog log = Telvonex.Core.Logging.Log.Create();
        private IMediaFrameWriteFilter output;
        private int audioFrames;
        private int videoFrames;

        public IMediaFrameWriteFilter Output
        {
            set
            {
                // Assigning Output a second time fails the assertion, so the chain can only be
                // wired once.
                Asserter.Requires(output == null);
                output = value;
            }
        }

        public int AudioFramesReceived => audioFrames;

        public int VideoFramesReceived => videoFrames;

        public void Start()
        {
            log.Debug("Start");
            Asserter.Requires(output != null);
            audioFrames = 0;
            videoFrames = 0;
            output.Start();
        }

        public void Stop()
        {
            log.Debug("Stop");
            // Stop only forwards the call, so the counts stay readable after the stream ends.
            output.Stop();
        }

        public void Write(MediaFrame mediaFrame)
        {
            Parameter.RequiresNotNull(mediaFrame);
            log.Trace("Write {0}", mediaFrame);

            if (mediaFrame.MajorFormat == MajorFormat.Audio)
            {
                // A frame is counted before it is forwarded, so it is included even if the next
                // filter throws on it.
                audioFrames++;
            }
            else if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                videoFrames++;
            }

            output.Write(mediaFrame);
        }
    }
}
