/*
 * Holds an image's width and height in pixels, with their product and a text form such as
 * 1280x720.
 */
using System.Globalization;

namespace Server.Streaming.MediaStreamingClient
{
    public class ImageResolution : IImageResolution
    {
        public ImageResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public long GetTotalNumberPixels()
        {
            // Widening to long before multiplying keeps 100000 by 100000, which is 10^10 pixels,
            // from overflowing int.
            return (long)Width * Height;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", Width, Height);
        }
    }
}
