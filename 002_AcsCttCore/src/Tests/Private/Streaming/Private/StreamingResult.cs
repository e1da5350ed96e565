/*
 * Carries the outcome of one streaming run: whether it ended without a caught error, and whether
 * any video and any audio frames arrived.
 */
namespace AcsCtt.Core.Tests.Private.Streaming.Private
{
    internal class StreamingResult
    {
        public StreamingResult(bool successful, bool videoReceived, bool audioReceived)
        {
            Successful = successful;
            VideoReceived = videoReceived;
            AudioReceived = audioReceived;
        }

        public bool Successful { get; }

        public bool VideoReceived { get; }

        public bool AudioReceived { get; }
    }
}
