using System;

namespace CA.Core.Timers
{
    /// <summary>
    /// Hands out elements once the delay each was scheduled with has passed, earliest due first.
    /// </summary>
    public interface IScheduler<T> : IDisposable
        where T : class
    {
        /// <exception cref="SchedulerStoppedException">The scheduler was stopped.</exception>
        void ScheduleElement(TimeSpan delay, T element);

        /// <summary>
        /// Blocks until the next element is due and returns it; returns null once the scheduler is
        /// stopped.
        /// </summary>
        T WaitForNextScheduledElement();

        void Stop();
    }
}
