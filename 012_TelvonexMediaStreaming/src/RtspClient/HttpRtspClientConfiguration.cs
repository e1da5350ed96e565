using Telvonex.Core.Logging;
using Telvonex.MediaStreaming.RtspClient.HttpConnection;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// Everything the RTSP-over-HTTP client needs. A forward gap in the RTP sequence numbers
    /// of a track larger than MaxRtpSequenceNumberGap ends the stream, unless careless mode is
    /// on, in which case lost packets and unexpected data only mark or skip what they touch.
    /// </summary>
    public class HttpRtspClientConfiguration
    {
        public HttpRtspClientConfiguration(
            RtspClientSessionParameters rtspClientSessionParameters,
            HttpConnectionConfiguration httpConnectionConfiguration,
            ClockDriftSettings clockDriftSettings,
            int maxRtpSequenceNumberGap,
            ILog log = null,
            StreamParameterReceivedAction streamParameterReceived = null,
            bool useCarelessMode = false)
        {
            RtspClientSessionParameters = rtspClientSessionParameters;
            HttpConnectionConfiguration = httpConnectionConfiguration;
            ClockDriftSettings = clockDriftSettings ?? ClockDriftSettings.Inactive;
            MaxRtpSequenceNumberGap = maxRtpSequenceNumberGap;
            Log = log ?? Telvonex.Core.Logging.Log.Create("Telvonex.MediaStreaming.RtspClient");
            StreamParameterReceived = streamParameterReceived;
            UseCarelessMode = useCarelessMode;
        }

        public RtspClientSessionParameters RtspClientSessionParameters { get; }

        public HttpConnectionConfiguration HttpConnectionConfiguration { get; }

        public ClockDriftSettings ClockDriftSettings { get; }

        public int MaxRtpSequenceNumberGap { get; }

        public ILog Log { get; }

        public StreamParameterReceivedAction StreamParameterReceived { get; }

        public bool UseCarelessMode { get; }
    }
}
