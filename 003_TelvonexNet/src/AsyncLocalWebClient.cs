/*
 * Turns the event-based string download of a LocalWebClient, which is built for the given local
 * endpoint, into an awaitable Task<string>. The completion handler finishes a
 * TaskCompletionSource, and the awaiting code detaches the handler afterwards.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace Telvonex.Net
{
    internal class AsyncLocalWebClient : IAsyncLocalWebClient
    {
        public async Task<string> DownloadStringTaskAsync(Uri address, IPEndPoint localEndpoint)
        {
            var webClient = new LocalWebClient(localEndpoint);
            var tcs = new TaskCompletionSource<string>();
            // The handler only fills the TaskCompletionSource. When the download was cancelled
            // without an error, reading e.Result throws, and the catch turns that into a faulted
            // task. The Try methods let a repeated completion pass silently.
            DownloadStringCompletedEventHandler completedHandler = (s, e) =>
            {
                try
                {
                    if (e.Error != null)
                    {
                        tcs.TrySetException(e.Error);
                    }
                    else
                    {
                        tcs.TrySetResult(e.Result);
                    }
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            };
            // The handler is attached before the download starts, so an early completion still
            // finds it.
            webClient.DownloadStringCompleted += completedHandler;
            webClient.DownloadStringAsync(address);

            try
            {
                return await tcs.Task;
            }
            finally
            {
                // Detached and disposed whether the download succeeded or faulted.
                webClient.DownloadStringCompleted -= completedHandler;
                webClient.Dispose();
            }
        }
    }
}
