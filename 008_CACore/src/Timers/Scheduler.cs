/*
 * Keeps elements by due time, measured on a stopwatch started with the scheduler, and lets threads
 * block until the earliest element is due. All state sits under syncRoot, and ScheduleElement and
 * Stop pulse it so that waiters check again. After Stop, scheduling throws and waiting returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace CA.Core.Timers
{
    /// <summary>
    /// A scheduler whose waiting side blocks the calling thread.
    /// </summary>
    public class Scheduler<T> : IScheduler<T>
        where T : class
    {
        private readonly object syncRoot = new object();
        private readonly Stopwatch clock = Stopwatch.StartNew();

        // Due times with the elements due then, in the order they were scheduled.
        private readonly SortedDictionary<TimeSpan, Queue<T>> elements = new SortedDictionary<TimeSpan, Queue<T>>();
        private bool isStopped;

        public void ScheduleElement(TimeSpan delay, T element)
        {
            lock (syncRoot)
            {
                if (isStopped)
                {
                    throw new SchedulerStoppedException();
                }

                // Due time on the scheduler's own clock: an element scheduled at 10 s elapsed with
                // a 5 s delay is due at 15 s. Elements with equal due times share one queue.
                var due = clock.Elapsed + delay;
                Queue<T> queue;
                if (!elements.TryGetValue(due, out queue))
                {
                    queue = new Queue<T>();
                    elements.Add(due, queue);
                }

                queue.Enqueue(element);
                // Wakes every waiter, since the new element may be due before the one a waiter is
                // currently timing.
                Monitor.PulseAll(syncRoot);
            }
        }

        public T WaitForNextScheduledElement()
        {
            lock (syncRoot)
            {
                while (!isStopped)
                {
                    if (elements.Count == 0)
                    {
                        Monitor.Wait(syncRoot);
                        continue;
                    }

                    var first = elements.First();
                    var wait = first.Key - clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                    {
                        // Sleeps only until the earliest due time, e.g. 3 s when it is 12 s now
                        // and the first element is due at 15 s. A pulse ends the wait sooner, and
                        // the loop checks again.
                        Monitor.Wait(syncRoot, wait);
                        continue;
                    }

                    var element = first.Value.Dequeue();
                    if (first.Value.Count == 0)
                    {
                        elements.Remove(first.Key);
                    }

                    return element;
                }

                return null;
            }
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                isStopped = true;
                elements.Clear();
                Monitor.PulseAll(syncRoot);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
