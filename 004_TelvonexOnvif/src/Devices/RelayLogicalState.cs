namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// The Onvif relay logical state.
    /// </summary>
    public enum RelayLogicalState
    {
        /// <summary>
        /// Logical state set through SetRelayOutputStateAsync.
        /// </summary>
        Active,

        Inactive
    }
}
