using Telvonex.Core.Logging;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Lets at most the given number of video frames follow a sync point; the video frames
    /// after them are dropped until the next sync point.
    /// </summary>
    public class NonSyncPointLimiter : MediaFrameFilter
    {
        private readonly ILog log = Log.Create();
        private readonly int maxNonSyncPointFrames;
        private int nonSyncPointFrames;

        public NonSyncPointLimiter(int maxNonSyncPointFrames)
        {
            this.maxNonSyncPointFrames = maxNonSyncPointFrames;
        }

        public override void Start()
        {
            nonSyncPointFrames = 0;
            base.Start();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                if (mediaFrame.IsSyncPoint)
                {
                    nonSyncPointFrames = 0;
                }
                else if (++nonSyncPointFrames > maxNonSyncPointFrames)
                {
                    if (nonSyncPointFrames == maxNonSyncPointFrames + 1)
                    {
                        log.Warn("More than {0} video frames without a sync point: dropping video until the next one.", maxNonSyncPointFrames);
                    }

                    return;
                }
            }

            Output.Write(mediaFrame);
        }
    }
}
