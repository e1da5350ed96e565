using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Onvif.Common.ServiceCommunication.Public;

namespace Telvonex.Net
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Ends the wait when the token is cancelled, leaving the task itself to run to its end.
        /// </summary>
        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken ct)
        {
            return TaskEx2.WithCancellation(task, ct);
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
