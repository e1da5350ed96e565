namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Represents a request for a specific type of video analytics to be streamed from the camera.
    /// </summary>
    public enum AnalyticsRequest
    {
        /// <summary>
        /// Do not request video analytics.
        /// </summary>
        NoAnalytics,

        /// <summary>
        /// Request that the video analytics are to be streamed using a square bounding box.
        /// </summary>
        BoundingBox,

        /// <summary>
        /// Request that the video analytics are to be streamed using a polygon.
        /// </summary>
        Polygon
    }
}
