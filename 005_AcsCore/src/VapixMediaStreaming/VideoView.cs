using Telvonex.Core.Contracts;

namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Contains parameters for the part of the source image that is shown.
    /// </summary>
    public class VideoView
    {
        /// <summary>
        /// VideoView constructor
        /// </summary>
        /// <param name="videoViewIndex">A zero-based index specifying the video view that should be used.</param>
        /// <param name="useOverview">A bool value indicating whether the overview image should be displayed instead of a specific view.</param>
        public VideoView(int videoViewIndex = 0, bool useOverview = false)
        {
            // A negative index is rejected because the URL builders send index + 1 as a one-based
            // camera number.
            Parameter.Requires(videoViewIndex >= 0);

            VideoViewIndex = videoViewIndex;
            UseOverview = useOverview;
        }

        /// <summary>
        /// Gets the zero-based index for the view that should be shown.
        /// </summary>
        public int VideoViewIndex { get; private set; }

        /// <summary>
        /// Gets a boolean value indicating whether the overview image should be displayed instead of a specific view.
        /// </summary>
        public bool UseOverview { get; private set; }
    }
}
