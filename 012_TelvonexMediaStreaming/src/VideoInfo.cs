using System;
using System.IO;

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
            if (elements == null || elements.Length != 9)
            {
                throw new ArgumentException("A transformation matrix has 9 elements.", nameof(elements));
            }

            Elements = elements;
        }

        public float[] Elements { get; }
    }

    /// <summary>
    /// The description carried by a RawVideoRgb24 frame: width and height (32-bit integers),
    /// then optionally the 9 elements of the transformation matrix (32-bit floats).
    /// </summary>
    public class VideoInfo
    {
        private VideoInfo(int width, int height, VideoTransformationMatrix transformationMatrix)
        {
            Width = width;
            Height = height;
            TransformationMatrix = transformationMatrix;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Null when the frame carries no matrix.
        /// </summary>
        public VideoTransformationMatrix TransformationMatrix { get; }

        public static VideoInfo FromMediaFrame(MediaFrame mediaFrame)
        {
            var data = mediaFrame.GetData();
            if (mediaFrame.MajorFormat != MajorFormat.RawVideoRgb24 || data.Length < 8)
            {
                throw new MediaException("Frame {0} holds no video information.", mediaFrame);
            }

            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var width = reader.ReadInt32();
                var height = reader.ReadInt32();
                VideoTransformationMatrix matrix = null;
                if (data.Length >= 8 + (9 * 4))
                {
                    var elements = new float[9];
                    for (var i = 0; i < elements.Length; i++)
                    {
                        elements[i] = reader.ReadSingle();
                    }

                    matrix = new VideoTransformationMatrix(elements);
                }

                return new VideoInfo(width, height, matrix);
            }
        }
    }
}
