namespace AcsCore.VapixMediaStreaming
{
    using System.Linq;

    using Telvonex.Core.Contracts;
    using Telvonex.MediaStreaming;

    /// <summary>
    /// This class contains information on how a media stream should be setup.
    /// </summary>
    public class VapixMediaStreamConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VapixMediaStreamConfiguration"/> class.
        /// </summary>
        /// <param name="videoConfiguration">The video configuration.</param>
        /// <param name="audioRequest">The audio request.</param>
        /// <param name="isFailoverRecordingRequested">Indicated whether failover recordings are requested.</param>
        /// <param name="profile">Which stream profile to request. Can be null to specify to use camera default.</param>
        public VapixMediaStreamConfiguration(
            VideoConfiguration videoConfiguration,
            AudioRequest audioRequest,
            bool isFailoverRecordingRequested,
            string profile = null)
        {
            // A null profile means the camera default and skips the check; an empty string
            // contains no white space and passes.
            if (profile != null)
            {
                ThrowIfStreamProfileContainsWhiteSpace(profile);
            }

            this.VideoConfiguration = videoConfiguration;
            this.AudioRequest = audioRequest;
            this.IsFailoverRecordingRequested = isFailoverRecordingRequested;
            this.Profile = profile;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VapixMediaStreamConfiguration"/> class.
        /// </summary>
        /// <param name="videoConfiguration">The video configuration.</param>
        /// <param name="audioRequest">The audio request.</param>
        /// <param name="analyticsRequest">The analytics request.</param>
        /// <param name="isFailoverRecordingRequested">Indicated whether failover recordings are requested.</param>
        /// <param name="profile">Which stream profile to request. Can be null or empty string to specify to use camera default.</param>
        public VapixMediaStreamConfiguration(
            VideoConfiguration videoConfiguration,
            AudioRequest audioRequest = AudioRequest.Unessential,
            AnalyticsRequest analyticsRequest = AnalyticsRequest.NoAnalytics,
            bool isFailoverRecordingRequested = false,
            string profile = null)
        {
            // Same rule as the other constructor: only a non-null profile is checked for white
            // space.
            if (profile != null)
            {
                ThrowIfStreamProfileContainsWhiteSpace(profile);
            }

            this.VideoConfiguration = videoConfiguration;
            this.AudioRequest = audioRequest;
            this.AnalyticsRequest = analyticsRequest;
            this.IsFailoverRecordingRequested = isFailoverRecordingRequested;
            this.Profile = profile;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VapixMediaStreamConfiguration"/> class.
        /// Creates a stream configuration that will only video without audio or failover recording capabilities.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public VapixMediaStreamConfiguration(string profile)
        {
            // This overload requires a profile, because the profile is the only thing it sets
            // beyond the default video.
            Parameter.RequiresNotNull(profile, "profile");

            ThrowIfStreamProfileContainsWhiteSpace(profile);

            this.AudioRequest = AudioRequest.Unessential;
            // Builds video view 0 with M-JPEG encoding, which the filter creator streams over
            // HTTP multipart.
            this.VideoConfiguration = new VideoConfiguration(
                new VideoView(0, false),
                new VideoEncodingConfiguration(VideoEncoding.Mjpeg),
                null,
                null);

            // AnalyticsRequest and IsFailoverRecordingRequested keep their default enum and false
            // values here.
            this.Profile = profile;
        }

        /// <summary>
        /// Gets the video configuration. 
        /// If video is not requested this VideoConfiguration is null.
        /// </summary>
        public VideoConfiguration VideoConfiguration { get; private set; }

        /// <summary>
        /// Gets the audio request.
        /// </summary>
        public AudioRequest AudioRequest { get; private set; }

        /// <summary>
        /// Gets the analytics request.
        /// </summary>
        public AnalyticsRequest AnalyticsRequest { get; private set; }

        /// <summary>
        /// Gets a value indicating whether failover recording is requested.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if failover recording is requested; otherwise, <see langword="false"/>.
        /// </value>
        public bool IsFailoverRecordingRequested { get; private set; }

        /// <summary>
        /// Gets the profile.
        /// </summary>
        public string Profile { get; private set; }

        private static void ThrowIfStreamProfileContainsWhiteSpace(string streamProfile)
        {
            // Any Unicode white space counts, including tabs and line breaks, since the profile
            // name goes into the stream URL.
            if (streamProfile.Any(char.IsWhiteSpace))
            {
                throw new MediaException("Stream profiles must not contain white space. Found: \"{0}\"", streamProfile);
            }
        }
    }
}
