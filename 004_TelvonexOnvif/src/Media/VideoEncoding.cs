namespace Telvonex.Onvif.Media
{
    /// <summary>
    /// The video encodings of the ONVIF media service.
    /// </summary>
    public enum VideoEncoding
    {
        Jpeg,

        Mpeg4,

        H264
    }
}
