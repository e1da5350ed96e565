namespace Telvonex.Onvif.Media
{
    /// <summary>
    /// The rtsp transport protocol.
    /// </summary>
    public enum RtspTransport
    {
        /// <summary>
        /// Used by GetStreamUrlAsync to pick the transport of the returned stream url.
        /// </summary>
        Tcp,
        Http
    }
}
