using System;
using System.Threading;
using System.Threading.Tasks;
using CA.Core.Text;
using Server.Common;
using Telvonex.Core.Logging;
using Telvonex.MediaStreaming;

namespace Server.Streaming.FilterThreads
{
    /// <summary>
    /// Runs a filter thread as a task: from Start until the thread stops, by itself or because the
    /// token was cancelled.
    /// </summary>
    public class FilterChainRunner
    {
        private readonly IFilterThread filterThread;

        public FilterChainRunner(IFilterThread filterThread)
        {
            this.filterThread = filterThread;
        }

        /// <summary>
        /// Starts the thread and calls started once it streams. Cancelling stops the thread and
        /// ends the task as cancelled; an error of the thread ends it with a ServerException.
        /// </summary>
        public async Task ExecuteAsync(Action started, CancellationToken ct)
        {
            var stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Exception error = null;
            EventHandler onStarted = (sender, e) => started();
            EventHandler onStopped = (sender, e) => stopped.TrySetResult(true);
            EventHandler<FilterThreadErrorEventArgs> onError = (sender, e) => error = e.Error;

            filterThread.Started += onStarted;
            filterThread.Stopped += onStopped;
            filterThread.ErrorOccurred += onError;
            try
            {
                filterThread.Start();
                using (ct.Register(filterThread.Stop))
                {
                    await stopped.Task;
                }
            }
            finally
            {
                filterThread.Started -= onStarted;
                filterThread.Stopped -= onStopped;
                filterThread.ErrorOccurred -= onError;
            }

            if (error != null)
            {
                throw new ServerException(Format.Text("Filter thread {0} failed: {1}", filterThread.ThreadName, error.Message), error);
            }

            Log.Debug("Filter thread {0} stopped", filterThread.ThreadName);
            ct.ThrowIfCancellationRequested();
        }
    }
}
