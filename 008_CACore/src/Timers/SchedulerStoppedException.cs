using System;

namespace CA.Core.Timers
{
    /// <summary>
    /// Thrown when an element is scheduled on a stopped scheduler.
    /// </summary>
    public class SchedulerStoppedException : Exception
    {
        public SchedulerStoppedException()
            : base("The scheduler is stopped.")
        {
        }
    }
}
