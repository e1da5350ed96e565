using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    /// <summary>
    /// Starts work that blocks for a long time on a thread of its own instead of a pool thread.
    /// </summary>
    public static class LongRunningTask
    {
        public static Task Run(Action action)
        {
            return Run(action, CancellationToken.None);
        }

        public static Task Run(Action action, CancellationToken ct)
        {
            return Task.Factory.StartNew(action, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
