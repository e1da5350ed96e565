using Telvonex.MediaStreaming.Protocols.Rtsp;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// A track of the session: its SDP description, the URL it was set up with and the
    /// interleaved channel its RTP comes on (RTCP on the next one).
    /// </summary>
    internal sealed class RtpTrack
    {
        public RtpTrack(MediaDescription media, string url, int channel)
        {
            Media = media;
            Url = url;
            Channel = channel;
        }

        public MediaDescription Media { get; }

        public string Url { get; }

        public string Control => Media.Control;

        public int Channel { get; set; }

        /// <summary>
        /// The RTP time of the track at the PLAY reply (RTP-Info), if the device gave it.
        /// </summary>
        public uint? PlayTimestamp { get; set; }

        public static bool IsSupported(MediaDescription media)
        {
            return RtpDepacketizer.Create(media, null) != null;
        }
    }
}
