/*
 * Runs a caller's action after network changes, with at most one call pending at a time. Each
 * Receive call builds a Notifications object that subscribes to the INetworkChange event and
 * detaches when its token is cancelled. The first change passes SendNotification to Run.Delayed
 * with the hysteresis, and changes that arrive before it runs are ignored. Register does the same
 * once per action and keeps a CancellationTokenSource per action so that Unregister can cancel it.
 * The default hysteresis is ten seconds, and the parameterless constructor takes its events from a
 * NetworkChangeWrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Telvonex.Core.Logging;

using CA.Core.Threading;

namespace Telvonex.Net
{
    public class NetworkChangeNotifications : INetworkChangeNotifications
    {
        private readonly INetworkChange networkChange;
        private static readonly TimeSpan DefaultHysteresis = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Keyed by delegate equality, so the same method on the same target counts as one
        /// registration. The lock on this dictionary makes lookup and insert or removal a single
        /// step.
        /// </summary>
        private readonly Dictionary<Action, CancellationTokenSource> actions = new Dictionary<Action, CancellationTokenSource>();

        public NetworkChangeNotifications() : this(new NetworkChangeWrapper())
        {
        }

        public NetworkChangeNotifications(INetworkChange networkChange)
        {
            this.networkChange = networkChange;
        }

        public void Register(Action notifications)
        {
            Register(DefaultHysteresis, notifications);
        }

        public void Register(TimeSpan hysteresis, Action notifications)
        {
            lock (actions)
            {
                CancellationTokenSource cts;
                // Registering an action again is ignored, even with a different hysteresis; the
                // first hysteresis stays in effect.
                if (!actions.TryGetValue(notifications, out cts))
                {
                    cts = new CancellationTokenSource();
                    actions[notifications] = cts;
                    Receive(hysteresis, cts.Token, notifications);
                }
            }
        }

        public void Unregister(Action notifications)
        {
            lock (actions)
            {
                CancellationTokenSource cts;
                if (actions.TryGetValue(notifications, out cts))
                {
                    // Cancelling runs the Notifications callback that detaches the event handler
                    // and blocks any pending send.
                    cts.Cancel();
                    actions.Remove(notifications);
                }
            }
        }

        public void Receive(CancellationToken ct, Action notifications)
        {
            Receive(DefaultHysteresis, ct, notifications);
        }

        public void Receive(TimeSpan hysteresis, CancellationToken ct, Action notifications)
        {
            // Receive calls are not deduplicated: each one adds its own subscription, which lives
            // until its token is cancelled.
            var notificationHandler = new Notifications(networkChange, hysteresis, ct, notifications);
            notificationHandler.StartReceiveChangedEvents();
        }

        private class Notifications
        {
            private readonly INetworkChange networkChange;
            private readonly TimeSpan hysteresis;
            private readonly CancellationToken ct;
            private readonly Action notifications;
            private readonly object syncRoot = new object();
            private bool isNotificationScheduled;
            private bool isCanceled;

            public Notifications(INetworkChange networkChange, TimeSpan hysteresis, CancellationToken ct, Action notifications)
            {
                this.networkChange = networkChange;
                this.hysteresis = hysteresis;
                this.ct = ct;
                this.notifications = notifications;
            }

            public void StartReceiveChangedEvents()
            {
                Log.Debug("Starting");
                networkChange.NetworkChanged += NetworkChanged;
                // Registered after subscribing: a token that is already cancelled runs the
                // callback at once, and it then has a handler to remove.
                ct.Register(CancelReceiveChangedEvents);
            }

            private void CancelReceiveChangedEvents()
            {
                lock (syncRoot)
                {
                    // Set under the lock, so a SendNotification that is already scheduled sees it
                    // and returns without invoking the action.
                    isCanceled = true;
                }

                Log.Debug("Canceled");
                networkChange.NetworkChanged -= NetworkChanged;
            }

            private void NetworkChanged(object sender, EventArgs e)
            {
                lock (syncRoot)
                {
                    // For example, changes arriving at 0 s, 2 s and 5 s while the first send is
                    // still pending give one invocation.
                    if (isNotificationScheduled || isCanceled)
                    {
                        return;
                    }

                    isNotificationScheduled = true;
                }

                Run.Delayed(hysteresis, ct, () => { SendNotification(); });
            }

            private void SendNotification()
            {
                lock (syncRoot)
                {
                    if (isCanceled)
                    {
                        return;
                    }

                    // The flag is cleared before the action runs, so a change raised during the
                    // action schedules another send.
                    isNotificationScheduled = false;
                }

                Log.Debug("Send network changed notification");
                // Invoked outside the lock, so the action can take time, or raise further changes,
                // without holding syncRoot.
                notifications.Invoke();
            }
        }
    }
}
