namespace Telvonex.MediaStreaming.Protocols.Rtsp
{
    /// <summary>
    /// Names of the stream parameters a client can ask a device for with GET_PARAMETER.
    /// </summary>
    public static class RtspParameter
    {
        /// <summary>
        /// Whether the device keeps a failover recording of the stream while the client is away.
        /// </summary>
        public const string FailoverRecordingParameterName = "failoverrecording";
    }
}
