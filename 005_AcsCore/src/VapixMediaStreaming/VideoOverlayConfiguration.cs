namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Data for overlays in the video stream.
    /// </summary>
    public class VideoOverlayConfiguration
    {
        /// <summary>
        /// VideoOverlayConfiguration constructor
        /// </summary>
        public VideoOverlayConfiguration(bool? showClock = null, bool? showDate = null, bool? showText = null, bool? showImage = null)
        {
            // Each value is three-state: true sends "1", false sends "0", and null sends nothing,
            // which leaves the camera setting unchanged.
            ShowClock = showClock;
            ShowDate = showDate;
            ShowText = showText;
            ShowImage = showImage;
        }

        /// <summary>
        /// Gets whether the clock overlay should be displayed or not.
        /// </summary>
        public bool? ShowClock { get; private set; }

        /// <summary>
        /// Gets whether the date overlay should be displayed or not.
        /// </summary>
        public bool? ShowDate { get; private set; }

        /// <summary>
        /// Gets whether the text overlay should be displayed or not.
        /// </summary>
        public bool? ShowText { get; private set; }

        /// <summary>
        /// Gets whether the image overlay should be displayed or not.
        /// </summary>
        public bool? ShowImage { get; private set; }
    }
}
