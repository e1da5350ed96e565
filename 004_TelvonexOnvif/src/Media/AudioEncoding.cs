namespace Telvonex.Onvif.Media
{
    /// <summary>
    /// Supported audio encodings.
    /// </summary>
    public enum AudioEncoding
    {
        /// <summary>
        /// G.711 encoding
        /// </summary>
        G711,

        /// <summary>
        /// G.726 encoding
        /// </summary>
        G726,

        /// <summary>
        /// Advance Audio Codec Encoding
        /// </summary>
        Aac
    }
}
