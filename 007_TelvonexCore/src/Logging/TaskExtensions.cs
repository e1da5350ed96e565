using System.Threading.Tasks;

namespace Telvonex.Core.Logging
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Observes a task that nobody awaits: a fault is logged as fatal instead of being lost.
        /// </summary>
        public static void FailOnFaulted(this Task task)
        {
            task.ContinueWith(
                t => Log.Fatal("Unobserved task failed: {0}", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
