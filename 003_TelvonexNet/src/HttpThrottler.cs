/*
 * Sends HTTP work through one TaskThrottler, whose concurrency limit is chosen once from the OS
 * version, and counts queued and running tasks for logging. Each ThrottleAsync call counts its
 * task as queued. It then gives the throttler a wrapper that moves the count from queued to
 * running when the task starts, and lowers the running count in a finally when it ends. The
 * constructor also starts an endless loop that logs both counters every six seconds while any task
 * is running. The counters are shared by all callers and by that loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;

using CA.Core.Threading;

namespace Telvonex.Net
{
    [SingleInstance]
    public class HttpThrottler : IHttpThrottler
    {
        private readonly TaskThrottler taskThrottler;
        private static readonly Version FirstVersionWithoutLimit = new Version(6, 0, 6002, 17506);
        private const int HttpMaxConcurrency = 50;
        private const int HttpMaxConcurrencyWithHalfOpenConnectionLimit = 5;
        private static readonly TimeSpan LogInterval = TimeSpan.FromSeconds(6);
        private int queuedTasks;
        private int runningTasks;

        public HttpThrottler()
        {
            taskThrottler = new TaskThrottler(GetThrottlerConcurrency());
            // Started once per instance and never awaited; the loop runs for the instance's
            // lifetime.
            MonitorNumberOfRequestsAsync().FailOnFaulted();
        }

        public Task<TResult> ThrottleAsync<TResult>(Func<Task<TResult>> taskFunction, TaskPriority priority = TaskPriority.Medium)
        {
            return Log.Context(() =>
            {
                // A Func<Task<TResult>> is accepted where Func<Task> is expected because Func is
                // covariant and Task<TResult> derives from Task.
                LogQueuedTask(taskFunction);
                return taskThrottler.Run(
                    async () =>
                    {
                        try
                        {
                            // This runs when the throttler starts the wrapper, not when it is
                            // queued, so the gap between the two counts shows waiting work.
                            LogStartedTask();
                            return await taskFunction();
                        }
                        finally
                        {
                            // In a finally, so a faulted or cancelled task still lowers the
                            // running count.
                            LogFinishedTask();
                        }
                    },
                    priority);
            });
        }

        public Task ThrottleAsync(Func<Task> taskFunction, TaskPriority priority = TaskPriority.Medium)
        {
            return Log.Context(() =>
            {
                LogQueuedTask(taskFunction);
                return taskThrottler.Run(
                    async () =>
                    {
                        try
                        {
                            LogStartedTask();
                            await taskFunction();
                        }
                        finally
                        {
                            LogFinishedTask();
                        }
                    },
                    priority);
            });
        }

        private void LogQueuedTask(Func<Task> taskFunction)
        {
            // Target and Method name the delegate being queued, which helps tell throttled callers
            // apart in traces.
            Log.Trace("Queue task - Target: {0}, Method: {1}", taskFunction.Target, taskFunction.Method);
            Log.Trace(
                        "Queued tasks: {0}, Running tasks {1}",
                        Interlocked.Increment(ref queuedTasks),
                        runningTasks);
        }

        private void LogStartedTask()
        {
            Log.Trace(
                        "Start task - Queued tasks: {0}, Running tasks {1}",
                        Interlocked.Decrement(ref queuedTasks),
                        Interlocked.Increment(ref runningTasks));
        }

        private void LogFinishedTask()
        {
            Log.Trace("Task finished - Queued tasks: {0}, Running tasks {1}", queuedTasks, Interlocked.Decrement(ref runningTasks));
        }

        private static int GetThrottlerConcurrency()
        {
            // For example, an OS reporting 6.1.7601 is at or above 6.0.6002.17506 and gets 50
            // concurrent tasks, while 6.0.6001 gets 5.
            return Environment.OSVersion.Version >= FirstVersionWithoutLimit 
                ? HttpMaxConcurrency
                : HttpMaxConcurrencyWithHalfOpenConnectionLimit;
        }

        private async Task MonitorNumberOfRequestsAsync()
        {
            while (true)
            {
                // The field is read once into a local, so the check and the logged value agree.
                int runningTasks = this.runningTasks;
                if (runningTasks > 0)
                {
                    Log.Info("Number of ongoing HTTP requests: {0}, Queued: {1}", runningTasks, queuedTasks);
                }

                await TaskEx.Delay(LogInterval);
            }
        }
    }
}
