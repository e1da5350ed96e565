namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Why a stream ended; the payload of an end-of-stream frame.
    /// </summary>
    public enum EndOfStreamDescription
    {
        Default = 0,
        Reason = Default,
        EndedUnexpectedly = 1,
        Error = 2,
        FileError = 3,
        TimeIntervalEnded = 4,
        IntervalEnded = TimeIntervalEnded,
        RecordingsUnavailable = 5,
    }
}
