using System;
using Telvonex.Core.Logging;

namespace Telvonex.MediaStreaming.HttpMjpegClient
{
    /// <summary>
    /// Makes a video frame (a sync point) of each JPEG image it is given, after a MediaType
    /// frame with the image size (again whenever the size changes). Images carry no time: a
    /// frame gets the time it arrived, or, when that is within the tolerance of it, the time
    /// the mean frame interval predicts (less jitter); after a pause longer than
    /// maxFrameInterval the prediction starts anew.
    /// </summary>
    public class JpegFrameParser : IByteWriteFilter
    {
        private readonly ILog log = Log.Create();
        private readonly TimeSpan maxFrameInterval;
        private readonly TimeSpan tolerance;
        private int width;
        private int height;
        private DateTime? lastArrival;
        private DateTime? lastTime;
        private TimeSpan interval;

        public JpegFrameParser(TimeSpan maxFrameInterval, TimeSpan tolerance)
        {
            this.maxFrameInterval = maxFrameInterval;
            this.tolerance = tolerance;
        }

        public IMediaFrameWriteFilter Output { get; set; }

        public void Start()
        {
            width = 0;
            height = 0;
            lastArrival = null;
            Output.Start();
        }

        public void Stop()
        {
            Output.Stop();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            int imageWidth, imageHeight;
            if (!ReadSize(buffer, offset, count, out imageWidth, out imageHeight))
            {
                log.Warn("Skipping a part of {0} bytes that is not a JPEG image.", count);
                return;
            }

            if (imageWidth != width || imageHeight != height)
            {
                width = imageWidth;
                height = imageHeight;
                Output.Write(new MediaTypeFrame(new TelvonexMediaTypeArray(new TelvonexMediaType(VideoEncoding.Jpeg, width, height))));
            }

            var data = new byte[count];
            Buffer.BlockCopy(buffer, offset, data, 0, count);
            Output.Write(new MediaFrame(MajorFormat.Video, true, false, Stamp(), data));
        }

        /// <summary>
        /// Finds the frame header (SOF0-SOF3) of a JPEG image and reads its size.
        /// </summary>
        private static bool ReadSize(byte[] data, int offset, int count, out int imageWidth, out int imageHeight)
        {
            imageWidth = imageHeight = 0;
            var end = offset + count;
            if (count < 4 || data[offset] != 0xFF || data[offset + 1] != 0xD8)
            {
                return false;
            }

            for (var position = offset + 2; position + 9 <= end && data[position] == 0xFF;)
            {
                var marker = data[position + 1];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    imageHeight = (data[position + 5] << 8) | data[position + 6];
                    imageWidth = (data[position + 7] << 8) | data[position + 8];
                    return true;
                }

                position += 2 + ((data[position + 2] << 8) | data[position + 3]);
            }

            return false;
        }

        private DateTime Stamp()
        {
            var now = DateTime.UtcNow;
            var time = now;
            if (lastArrival.HasValue && now - lastArrival.Value <= maxFrameInterval)
            {
                var arrivalInterval = now - lastArrival.Value;
                interval = interval == TimeSpan.Zero ? arrivalInterval : TimeSpan.FromTicks(((interval.Ticks * 7) + arrivalInterval.Ticks) / 8);
                var expected = lastTime.Value + interval;
                time = (now - expected).Duration() <= tolerance ? expected : now;
                time = time > lastTime.Value ? time : lastTime.Value.AddTicks(1);
            }
            else
            {
                interval = TimeSpan.Zero;
            }

            lastArrival = now;
            lastTime = time;
            return time;
        }
    }
}
