namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// Relay mode for onvif devices.
    /// </summary>
    public enum RelayMode
    {
        /// <summary>
        /// Relay modes a relay output can be set to.
        /// </summary>
        Monostable,

        Bistable
    }
}
