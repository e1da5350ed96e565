/*
 * Splits one frame stream between two write filters by major format. Metadata frames go to the
 * metadata sink. Video, audio, configuration, media type and text frames go to the media sink.
 * End-of-stream and any other format go to both. Flush, Start and Stop are forwarded to the media
 * sink first, then the metadata sink.
 */
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace AcsCore.MediaFileFormat.Metadata
{
    public class MetadataSplitter : IFlushableMediaFrameWriteFilter
    {
        private readonly IFlushableMediaFrameWriteFilter mediaSink;
        private readonly IFlushableMediaFrameWriteFilter metadataSink;

        public MetadataSplitter(IFlushableMediaFrameWriteFilter mediaSink, IFlushableMediaFrameWriteFilter metadataSink)
        {
            this.mediaSink = mediaSink;
            this.metadataSink = metadataSink;
        }

        public void Write(MediaFrame mediaFrame)
        {
            switch (mediaFrame.MajorFormat)
            {
                case MajorFormat.Metadata:
                    metadataSink.Write(mediaFrame);
                    break;
                case MajorFormat.Video:
                case MajorFormat.Audio:
                case MajorFormat.Configuration:
                case MajorFormat.MediaType:
                case MajorFormat.Text:
                    mediaSink.Write(mediaFrame);
                    break;
                case MajorFormat.EndOfStream:
                    // Both sinks get the end-of-stream frame, the media sink first.
                    mediaSink.Write(mediaFrame);
                    metadataSink.Write(mediaFrame);
                    break;
                default:
                    //mediaFrame could be something not supported by the nexts filters, 
                    //but the thread that uses this MetadataSplitter is for recording so send it on
                    mediaSink.Write(mediaFrame);
                    metadataSink.Write(mediaFrame);
                    break;
            }
        }

        public void Flush()
        {
            // An exception from the media sink's Flush leaves the metadata sink unflushed.
            this.mediaSink.Flush();
            this.metadataSink.Flush();
        }

        public void Start()
        {
            Log.Debug("Start");
            // If the media sink's Start throws, the metadata sink is never started.
            this.mediaSink.Start();
            this.metadataSink.Start();
        }

        public void Stop()
        {
            Log.Debug("Stop");
            this.mediaSink.Stop();
            this.metadataSink.Stop();
        }
    }
}
