namespace Telvonex.Net
{
    using System;
    using System.Threading;

    /// <summary>
    /// Callback subscriptions for possible network changes. A hysteresis period presumably groups
    /// bursts of changes into fewer callbacks. Unregister takes the same delegate instance that was
    /// registered, and the Receive overloads end their subscription through the cancellation token.
    /// </summary>
    public interface INetworkChangeNotifications
    {
        /// <summary>
        /// Registers a callback that should be called when something
        /// that may indicate a network change occurs, e.g an address is added
        /// removed or changed.
        /// </summary>
        void Register(Action notifications);

        /// <summary>
        /// Registers a callback that should be called when something
        /// that may indicate a network change occurs, e.g an address is added
        /// removed or changed.
        /// </summary>
        void Register(TimeSpan hysteresis, Action notifications);
        
        /// <summary>
        /// Unregisters a callback, no notifications will occur after this call
        /// for this callback.
        /// </summary>
        void Unregister(Action notifications);

        /// <summary>
        /// Receives a callback when something that may indicate a network change occurs,
        /// e.g an address is added removed or changed.
        /// </summary>
        void Receive(CancellationToken ct, Action notifications);

        /// <summary>
        /// Receives a callback when something that may indicate a network change occurs,
        /// e.g an address is added removed or changed.
        /// </summary>
        void Receive(TimeSpan hysteresis, CancellationToken ct, Action notifications);
    }
}
