using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Hands frames to Output on a thread of its own, so that a slow output does not hold up
    /// the reading; at most the given number of frames wait, beyond that Write waits. An error
    /// of the output is thrown by the next Write or by Stop.
    /// </summary>
    public class AsynchronousFrameBuffer : MediaFrameFilter
    {
        private static readonly TimeSpan AddTimeout = TimeSpan.FromMilliseconds(100);

        private readonly int maxNumberBufferedFrames;
        private BlockingCollection<MediaFrame> queue;
        private Thread worker;
        private volatile Exception outputError;

        public AsynchronousFrameBuffer(int maxNumberBufferedFrames)
        {
            this.maxNumberBufferedFrames = maxNumberBufferedFrames;
        }

        public override void Start()
        {
            base.Start();
            outputError = null;
            queue = new BlockingCollection<MediaFrame>(maxNumberBufferedFrames);
            worker = new Thread(WriteFrames) { IsBackground = true, Name = "AsynchronousFrameBuffer" };
            worker.Start();
        }

        public override void Stop()
        {
            if (queue != null)
            {
                queue.CompleteAdding();
                worker.Join();
                queue = null;
            }

            base.Stop();
            ThrowIfOutputFailed();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            ThrowIfOutputFailed();
            while (!queue.TryAdd(mediaFrame, AddTimeout))
            {
                ThrowIfOutputFailed();
            }
        }

        private void WriteFrames()
        {
            foreach (var mediaFrame in queue.GetConsumingEnumerable())
            {
                try
                {
                    Output.Write(mediaFrame);
                }
                catch (Exception e)
                {
                    outputError = e;
                    return;
                }
            }
        }

        private void ThrowIfOutputFailed()
        {
            var error = outputError;
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
