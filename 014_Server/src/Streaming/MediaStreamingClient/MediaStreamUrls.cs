using System;

namespace Server.Streaming.MediaStreamingClient
{
    public class MediaStreamUrls
    {
        public MediaStreamUrls(Uri rtspUrl, Uri httpUrl)
        {
            RtspUrl = rtspUrl;
            HttpUrl = httpUrl;
        }

        /// <summary>
        /// The stream's RTSP URL, named inside the HTTP tunnel.
        /// </summary>
        public Uri RtspUrl { get; }

        /// <summary>
        /// The HTTP URL the RTSP tunnel connects to.
        /// </summary>
        public Uri HttpUrl { get; }
    }
}
