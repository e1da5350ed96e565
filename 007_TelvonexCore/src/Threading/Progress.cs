using System;

namespace Telvonex.Core.Threading
{
    /// <summary>
    /// Reports progress by calling the handler at once on the reporting thread (unlike
    /// System.Progress, which posts to the synchronization context it was created on).
    /// </summary>
    public class Progress<T> : IProgress<T>
    {
        private readonly Action<T> handler;

        public Progress(Action<T> handler)
        {
            this.handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public void Report(T value)
        {
            handler(value);
        }
    }
}
