using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.MediaStreaming.RtspClient
{
    /// <summary>
    /// What the RTSP session asks for: the stream's RTSP URL (its query names the stream), the
    /// User-Agent, the stream parameters to ask for with GET_PARAMETER, whether audio tracks
    /// are left out of the SETUP, extra header lines for every RTSP request, and the time the
    /// start of each track is to map to (playback of a recording; null: the time of the PLAY
    /// reply), with a callback for each track's mapping of media time to local time.
    /// </summary>
    public class RtspClientSessionParameters
    {
        public RtspClientSessionParameters(
            Uri rtspStreamUri,
            string userAgent,
            IEnumerable<string> parameterNamesToGet = null,
            bool skipAudio = false,
            IEnumerable<string> additionalHeaders = null,
            bool allowBasicAuthentication = true,
            Action<DateTime, DateTime> mediaTimeMappingUpdated = null,
            DateTime? trackRTPOltMapping = null)
        {
            RtspStreamUri = rtspStreamUri;
            UserAgent = userAgent;
            ParameterNamesToGet = (parameterNamesToGet ?? Enumerable.Empty<string>()).ToList();
            SkipAudio = skipAudio;
            AdditionalHeaders = (additionalHeaders ?? Enumerable.Empty<string>()).ToList();
            AllowBasicAuthentication = allowBasicAuthentication;
            MediaTimeMappingUpdated = mediaTimeMappingUpdated;
            TrackRtpOltMapping = trackRTPOltMapping;
        }

        public Uri RtspStreamUri { get; }

        public string UserAgent { get; }

        public IReadOnlyList<string> ParameterNamesToGet { get; }

        public bool SkipAudio { get; }

        public IReadOnlyList<string> AdditionalHeaders { get; }

        public bool AllowBasicAuthentication { get; }

        public Action<DateTime, DateTime> MediaTimeMappingUpdated { get; }

        public DateTime? TrackRtpOltMapping { get; }
    }
}
