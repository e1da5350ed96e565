namespace Telvonex.MediaStreaming.RtspClient
{
    public static class HttpRtspClientInitializer
    {
        /// <summary>
        /// Makes the filter thread an RTSP-over-HTTP client: its source and input become the
        /// HTTP tunnel to the device, its output the parser that turns the interleaved RTP into
        /// media frames for the given filter (a MediaType frame first). The thread is not
        /// started.
        /// </summary>
        public static void InitializeHttpRtspClient(ByteFilterThread filterThread, IMediaFrameWriteFilter output, HttpRtspClientConfiguration configuration)
        {
            var tunnel = new HttpRtspTunnel(configuration);
            filterThread.Source = tunnel;
            filterThread.Input = tunnel;
            filterThread.Output = new RtspInterleavedParser(tunnel, configuration) { Output = output };
        }
    }
}
