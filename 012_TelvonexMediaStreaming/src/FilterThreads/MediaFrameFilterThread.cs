using System.Threading;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// A filter thread for frame sources such as recording files: reads frames from Input and
    /// writes them to Output until an end-of-stream frame (which is written too) or null.
    /// </summary>
    public class MediaFrameFilterThread : FilterThread
    {
        public MediaFrameFilterThread(ThreadPriority priority)
            : base(priority)
        {
        }

        public IMediaFrameReadFilter Input { get; set; }

        public IMediaFrameWriteFilter Output { get; set; }

        protected override bool HasChain => Input != null && Output != null;

        protected override void StartOutput()
        {
            Output.Start();
        }

        protected override void StopOutput()
        {
            Output.Stop();
        }

        protected override void Pump()
        {
            while (!StopRequested)
            {
                var mediaFrame = Input.Read();
                if (mediaFrame == null)
                {
                    break;
                }

                Output.Write(mediaFrame);
                if (mediaFrame.MajorFormat == MajorFormat.EndOfStream)
                {
                    break;
                }
            }
        }
    }
}
