namespace Telvonex.Onvif.Events
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Exposes methods for the retrieving events from an onvif device.
    /// </summary>
    public interface IOnvifEventService
    {
        /// <summary>
        /// Creates an event subscription.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="filter">The event filter.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Return a <see cref="Task{EventSubscription}"/> task.
        /// </returns>
        Task<EventSubscription> CreateEventSubscriptionAsync(OnvifDevice device, EventSubscriptionFilter filter, CancellationToken ct);

        /// <summary>
        /// Retrieves events for a given pull point subscription.
        /// </summary>
        /// <param name="eventSubscription">The event subscription.</param>
        /// <param name="timeout">The timeout for pull messages operation.</param>
        /// <param name="messageLimit">The limit of messages allowed to pull.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task{IEnumerable{OnvifEvent}}"/> task.
        /// </returns>
        Task<IEnumerable<OnvifEvent>> RetrieveEventsAsync(EventSubscription eventSubscription, string timeout, int messageLimit, CancellationToken ct);

        /// <summary>
        /// Sets synchronization point.
        /// </summary>
        /// <param name="eventSubscription">The event subscription.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>
        /// Returns a <see cref="Task"/> task.
        /// </returns>
        Task SetSynchronizationPointAsync(EventSubscription eventSubscription, CancellationToken ct);
    }
}
