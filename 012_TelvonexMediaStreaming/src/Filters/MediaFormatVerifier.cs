/*
 * Checks the stream's MediaType frames against the expected video and audio encodings and forwards
 * every frame it does not reject. Only MediaType frames are parsed and tested. The first failing
 * test throws a MediaException tagged Video or Audio, and that frame is not forwarded.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Checks that the stream's media type holds the asked-for video (None: no video) and one
    /// of the accepted audio encodings (None: no audio); else throws a MediaException.
    /// </summary>
    public class MediaFormatVerifier : MediaFrameFilter
    {
        private readonly VideoEncoding videoEncoding;
        /// <summary>
        /// Copied into a list once by the constructor. A stream without audio passes only when this
        /// list holds AudioEncoding.None.
        /// </summary>
        private readonly List<AudioEncoding> acceptedAudioEncodings;

        public MediaFormatVerifier(VideoEncoding videoEncoding, IEnumerable<AudioEncoding> acceptedAudioEncodings)
        {
            this.videoEncoding = videoEncoding;
            this.acceptedAudioEncodings = acceptedAudioEncodings.ToList();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                var mediaTypes = TelvonexMediaTypeArray.Parse(mediaFrame.GetData());
                // A missing video track counts as VideoEncoding.None, so it is compared like any
                // other encoding.
                var video = mediaTypes.VideoMediaType?.VideoEncoding ?? VideoEncoding.None;
                if (!VideoEncodingConverter.Matches(videoEncoding, video))
                {
                    throw new MediaException(Text("Expected video {0}, but the stream has {1}.", videoEncoding, video), ErrorMediaType.Video);
                }

                var audio = mediaTypes.AudioMediaType?.AudioEncoding ?? AudioEncoding.None;
                if (!acceptedAudioEncodings.Contains(audio))
                {
                    throw new MediaException(Text("Audio {0} is not accepted.", audio), ErrorMediaType.Audio);
                }
            }

            // Reached by every frame that is not a MediaType frame, and by MediaType frames that
            // passed both tests.
            Output.Write(mediaFrame);
        }

        private static string Text(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
