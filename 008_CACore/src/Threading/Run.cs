using System;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Threading
{
    /// <summary>
    /// Runs actions later.
    /// </summary>
    public static class Run
    {
        /// <summary>
        /// Runs the action once the delay has passed, unless the token is cancelled before.
        /// </summary>
        public static Task Delayed(TimeSpan delay, CancellationToken ct, Action action)
        {
            return Task.Delay(delay, ct).ContinueWith(
                t => action(),
                ct,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default);
        }
    }
}
