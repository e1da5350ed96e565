using System;
using System.Linq;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// How decoded video is to be shown: the 3x3 matrix (row by row) that maps its pixels onto
    /// the view, e.g. for a rotated or dewarped image.
    /// </summary>
    public class VideoTransformationMatrix
    {
        public VideoTransformationMatrix(float[] elements)
        {
            Elements = elements;
        }

        public float[] Elements { get; }
    }

    /// <summary>
    /// The description a RawVideoRgb24 frame starts with: the 9 elements (32-bit floats) of the
    /// transformation matrix, or nothing when there is none.
    /// </summary>
    public class VideoInfo
    {
        public VideoTransformationMatrix TransformationMatrix { get; private set; }

        public static VideoInfo FromMediaFrame(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat != MajorFormat.RawVideoRgb24)
            {
                throw new MediaException("Frame {0} holds no video information.", mediaFrame);
            }

            var data = mediaFrame.GetData();
            return new VideoInfo
            {
                TransformationMatrix = data.Length < 36 ? null : new VideoTransformationMatrix(Enumerable.Range(0, 9).Select(i => BitConverter.ToSingle(data, i * 4)).ToArray()),
            };
        }
    }
}
