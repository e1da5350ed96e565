namespace Telvonex.Onvif.Devices
{
    /// <summary>
    /// The relay idle state.
    /// </summary>
    public enum RelayIdleState
    {
        /// <summary>
        /// State of the relay when it is not active.
        /// </summary>
        Open,

        Closed
    }
}
