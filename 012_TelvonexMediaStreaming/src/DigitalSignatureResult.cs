namespace Telvonex.MediaStreaming
{
    /// <summary>
    /// Whether the data of a frame read back from a file matches the signature stored with it.
    /// </summary>
    public enum DigitalSignatureResult
    {
        Unknown = 0,
        Pass = 1,
        Fail = 2,
    }
}
