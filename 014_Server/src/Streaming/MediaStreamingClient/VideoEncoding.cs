namespace Server.Streaming.MediaStreamingClient
{
    /// <summary>
    /// The video encodings a media profile can ask an encoder for; Mjpeg is ONVIF's JPEG.
    /// </summary>
    public enum VideoEncoding
    {
        H264,
        Mjpeg,
        Mpeg4
    }
}
