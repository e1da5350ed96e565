namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// An image size in pixels; its text is "WidthxHeight", e.g. "1280x720".
    /// </summary>
    public interface IImageResolution
    {
        int Width { get; }

        int Height { get; }

        long GetTotalNumberPixels();
    }
}
