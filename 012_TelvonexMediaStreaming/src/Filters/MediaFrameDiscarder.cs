using Telvonex.Core.Logging;

namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Drops frames that lost parts on the way (when asked to) and frames whose data is
    /// unusable or fails its signature check (when asked to).
    /// </summary>
    public class MediaFrameDiscarder : MediaFrameFilter
    {
        private readonly ILog log = Log.Create();
        private readonly bool discardIncompleteFrame;
        private readonly bool discardInvalidFrame;

        public MediaFrameDiscarder(bool discardIncompleteFrame, bool discardInvalidFrame)
        {
            this.discardIncompleteFrame = discardIncompleteFrame;
            this.discardInvalidFrame = discardInvalidFrame;
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if ((discardIncompleteFrame && mediaFrame.IsIncomplete)
                || (discardInvalidFrame && (mediaFrame.IsInvalid || mediaFrame.DigitalSignatureValidity == DigitalSignatureResult.Fail)))
            {
                log.Debug("Discarding {0}", mediaFrame);
                return;
            }

            Output.Write(mediaFrame);
        }
    }
}
