using System;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// A frame that tells the filters after it how playback goes: whether the data rate of the
    /// video is being limited.
    /// </summary>
    public class StatusFrame : MediaFrame
    {
        public StatusFrame(bool isDataRateLimited)
            : base(MajorFormat.Status, false, false, DateTime.MinValue, new[] { isDataRateLimited ? (byte)1 : (byte)0 })
        {
            IsDataRateLimited = isDataRateLimited;
        }

        public bool IsDataRateLimited { get; }
    }
}
