using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Net
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Ends the wait when the token is cancelled, leaving the task itself to run to its end.
        /// </summary>
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken ct)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (ct.Register(() => cancelled.TrySetResult(true)))
            {
                if (task != await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false))
                {
                    throw new OperationCanceledException(ct);
                }
            }

            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the action when the task ends, however it ends; the returned task ends as the task did.
        /// </summary>
        public static async Task Finally(this Task task, Action action)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            finally
            {
                action();
            }
        }
    }
}
