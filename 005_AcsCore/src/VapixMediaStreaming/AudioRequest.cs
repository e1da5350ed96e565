namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Represents whether audio is required, not needed, or only an option in a streaming setup.
    /// To use this type, or give any consideration to audio, the configuration must be passed to an
    /// overload <see cref="IVapixFilterThreadCreator"/> that supports audio.
    /// </summary>
    public enum AudioRequest
    {
        /// <summary>
        /// Audio is <em>required</em> for the streaming to succeed, i.e. a failure will occur if the camera
        /// cannot provide audio from its microphone or from the audio out connector.
        /// </summary>
        AudioRequired,

        /// <summary>
        /// Use no audio for this stream. This is intended to disable audio in situations
        /// where it would otherwise be required. For example, the stream archiving component must
        /// have audio, since archiving does not support the media stream with no audio. This option
        /// is intended for concurrent live-view streams that only show video. There is no performance
        /// advantage of not having audio.
        /// </summary>
        NoAudio,

        /// <summary>
        /// It is <em>unessential</em> whether audio is streamed from the camera or not.
        /// This is the quickest way to start streaming since no audio discovery will be performed.
        /// </summary>
        Unessential
    }
}
