namespace Telvonex.Net
{
    using System;
    using System.Threading.Tasks;
    using Telvonex.Core.Threading;

    /// <summary>
    /// Interface for an http throttler implementation, a place where outgoing
    /// requests without priority are throttled.
    /// </summary>
    public interface IHttpThrottler
    {
        /// <summary>
        /// Wraps a <see cref="Task{TResult}"/>, and throttles it
        /// against other outgoing requests.
        /// </summary>
        Task<TResult> ThrottleAsync<TResult>(
            Func<Task<TResult>> taskFunction,
            TaskPriority priority = TaskPriority.Medium);

        /// <summary>
        /// Wraps a <see cref="Task"/>, and throttles it
        /// against other outgoing requests.
        /// </summary>
        Task ThrottleAsync(
            Func<Task> taskFunction,
            TaskPriority priority = TaskPriority.Medium);
    }
}
