/*
 * Limits how many asynchronous operations run at once. Run waits for a slot in EnterAsync, awaits
 * the operation, and gives the slot back in Exit even when the operation throws. EnterAsync and
 * Exit share the running count and the waiting queues under one lock. A freed slot goes straight
 * to the first waiter of the lowest priority value, so running never drops while anyone is
 * waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    /// <summary>
    /// Runs at most a given number of tasks at a time; the others wait, and a free slot goes to the
    /// waiting task of highest priority, first come first served within one priority.
    /// </summary>
    public class TaskThrottler
    {
        private readonly int maxConcurrency;
        /// <summary>
        /// Enumerated in ascending key order, so Exit looks at the lowest priority value first; a
        /// queue stays here once created, even after it empties.
        /// </summary>
        private readonly SortedDictionary<TaskPriority, Queue<TaskCompletionSource<bool>>> waiting =
            new SortedDictionary<TaskPriority, Queue<TaskCompletionSource<bool>>>();

        /// <summary>
        /// Slots in use, from 0 to maxConcurrency. With a limit of 2, two callers enter at once and
        /// a third waits until one of them exits.
        /// </summary>
        private int running;

        public TaskThrottler(int maxConcurrency)
        {
            if (maxConcurrency < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxConcurrency));
            }

            this.maxConcurrency = maxConcurrency;
        }

        public async Task<TResult> Run<TResult>(Func<Task<TResult>> taskFunction, TaskPriority priority)
        {
            await EnterAsync(priority).ConfigureAwait(false);
            try
            {
                return await taskFunction().ConfigureAwait(false);
            }
            finally
            {
                Exit();
            }
        }

        public Task Run(Func<Task> taskFunction, TaskPriority priority)
        {
            return Run(
                async () =>
                {
                    await taskFunction().ConfigureAwait(false);
                    return true;
                },
                priority);
        }

        private Task EnterAsync(TaskPriority priority)
        {
            lock (waiting)
            {
                if (running < maxConcurrency)
                {
                    running++;
                    return Task.FromResult(true);
                }

                Queue<TaskCompletionSource<bool>> queue;
                if (!waiting.TryGetValue(priority, out queue))
                {
                    queue = new Queue<TaskCompletionSource<bool>>();
                    waiting.Add(priority, queue);
                }

                // Exit completes this outside the lock; the asynchronous continuation keeps the
                // waiter's code from running on the exiting thread.
                var slot = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                queue.Enqueue(slot);
                return slot.Task;
            }
        }

        private void Exit()
        {
            TaskCompletionSource<bool> next = null;
            lock (waiting)
            {
                foreach (var queue in waiting.Values)
                {
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                        break;
                    }
                }

                // The slot passes straight to the next task, so the running count stays the same.
                if (next == null)
                {
                    running--;
                }
            }

            next?.SetResult(true);
        }
    }
}
