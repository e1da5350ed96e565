using System.Globalization;

namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Entity class that holds all settings for a Onvif camera relay output
    /// </summary>
    public class RelayOutputSettings
    {
        /// <summary>
        /// All settings come from one relay output and are set only here.
        /// </summary>
        public RelayOutputSettings(RelayMode relayMode, string delayTime, RelayIdleState relayIdleState, RelayOutputId id)
        {
            RelayMode = relayMode;
            DelayTime = delayTime;
            RelayIdleState = relayIdleState;
            Id = id;
        }

        /// <summary>
        /// Gets the relay mode.
        /// </summary>
        /// <value>The relay mode.</value>
        public RelayMode RelayMode { get; private set; }

        /// <summary>
        /// Gets the delay time.
        /// </summary>
        /// <value>The delay time.</value>
        public string DelayTime { get; private set; }

        /// <summary>
        /// Gets the relay idle state.
        /// </summary>
        /// <value>The relay idle state.</value>
        public RelayIdleState RelayIdleState { get; private set; }

        /// <summary>
        /// Not included in ToString, so logged settings do not show which relay they belong to.
        /// </summary>
        public RelayOutputId Id { get; private set; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RelayMode: {0}, DelayTime: {1}, RelayIdleState: {2}", RelayMode, DelayTime, RelayIdleState);
        }
    }
}
