namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// The encoding of an audio stream. None: the stream has no audio; Unknown: an encoding
    /// this library does not know. G711 covers both the µ-law and the A-law variant.
    /// </summary>
    public enum AudioEncoding
    {
        None = 0,
        Unknown = 1,
        Pcm = 2,
        G711 = 3,
        G726 = 4,
        Aac = 5,
        AAC = Aac,
    }
}
