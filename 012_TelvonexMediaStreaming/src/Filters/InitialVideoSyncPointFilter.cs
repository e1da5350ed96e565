namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Drops the video frames that come before the first video sync point, which cannot be
    /// decoded; every other frame passes.
    /// </summary>
    public class InitialVideoSyncPointFilter : MediaFrameFilter
    {
        private bool syncPointReceived;

        public override void Start()
        {
            syncPointReceived = false;
            base.Start();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                if (!syncPointReceived && !mediaFrame.IsSyncPoint)
                {
                    return;
                }

                syncPointReceived = true;
            }

            Output.Write(mediaFrame);
        }
    }
}
