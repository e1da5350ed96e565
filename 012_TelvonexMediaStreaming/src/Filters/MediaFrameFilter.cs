namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// A write filter that passes frames on to the next one, Output; Start and Stop are passed
    /// on too.
    /// </summary>
    public abstract class MediaFrameFilter : IMediaFrameWriteFilter
    {
        public IMediaFrameWriteFilter Output { get; set; }

        public virtual void Start()
        {
            if (Output == null)
            {
                throw new System.InvalidOperationException("Output filter has not been set.");
            }

            Output.Start();
        }

        public virtual void Stop()
        {
            Output.Stop();
        }

        public abstract void Write(MediaFrame mediaFrame);
    }
}
