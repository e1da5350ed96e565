/*
 * Merges the static NetworkChange address and availability events into one instance event. Either
 * change raises NetworkChanged with this wrapper as sender and empty event args.
 */
using System;
using System.Net.NetworkInformation;

using Telvonex.Core.Logging;

namespace Telvonex.Net
{
    public class NetworkChangeWrapper : INetworkChange
    {
        private event EventHandler<EventArgs> NetworkChangedImpl;
        public event EventHandler<EventArgs> NetworkChanged
        {
            // The static NetworkChange handlers are attached with the first subscriber and
            // detached with the last, so each change reaches every subscriber once.
            add
            {
                // Checked before adding, so only the first subscriber attaches the static
                // handlers.
                if (NetworkChangedImpl == null)
                {
                    NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
                    NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
                }

                NetworkChangedImpl += value;
            }

            remove
            {
                NetworkChangedImpl -= value;
                if (NetworkChangedImpl == null)
                {
                    NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
                    NetworkChange.NetworkAvailabilityChanged -= NetworkAvailabilityChanged;
                }
            }
        }

        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            Log.Debug("Network address changed");
            OnNetworkChanged();
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            Log.Debug("Network availability changed");
            OnNetworkChanged();
        }

        private void OnNetworkChanged()
        {
            // Copying to a local means a subscriber removed on another thread between the check
            // and the call cannot leave a null delegate to invoke.
            var handler = NetworkChangedImpl;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
