using System.Threading;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// A filter thread for network streams: reads bytes from Input (e.g. the connection that is
    /// also the Source) and writes them to Output (e.g. a parser that makes frames of them).
    /// </summary>
    public class ByteFilterThread : FilterThread
    {
        private const int BufferSize = 64 * 1024;

        public ByteFilterThread(ThreadPriority priority)
            : base(priority)
        {
        }

        public IByteReadFilter Input { get; set; }

        public IByteWriteFilter Output { get; set; }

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
            var buffer = new byte[BufferSize];
            while (!StopRequested)
            {
                var read = Input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    break;
                }

                Output.Write(buffer, 0, read);
            }
        }
    }
}
