namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// The kinds of application data a camera can stream.
    /// </summary>
    public enum ApplicationDataFormat
    {
        Metadata
    }
}
