using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Onvif.Common.ServiceCommunication.Public
{
    /// <summary>
    /// Task helpers.
    /// </summary>
    public static class TaskEx2
    {
        /// <summary>
        /// A task that ends as the given one does, or is cancelled as soon as the token is, without
        /// waiting for the given task; a later fault of that task is still observed.
        /// </summary>
        public static Task<T> WithCancellation<T>(Task<T> task, CancellationToken ct)
        {
            if (!ct.CanBeCanceled || task.IsCompleted)
            {
                return task;
            }

            var completion = new TaskCompletionSource<T>();
            var registration = ct.Register(() => completion.TrySetCanceled());
            task.ContinueWith(t =>
            {
                registration.Dispose();
                if (t.IsFaulted)
                {
                    completion.TrySetException(t.Exception.InnerExceptions);
                }
                else if (t.IsCanceled)
                {
                    completion.TrySetCanceled();
                }
                else
                {
                    completion.TrySetResult(t.Result);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return completion.Task;
        }
    }
}
