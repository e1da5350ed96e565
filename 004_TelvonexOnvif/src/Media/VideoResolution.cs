namespace Telvonex.Onvif.Media
{
    /// <summary>
    /// A width and height in pixels.
    /// </summary>
    public class VideoResolution
    {
        public VideoResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }
}
