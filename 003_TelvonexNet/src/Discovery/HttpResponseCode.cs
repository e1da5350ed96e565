namespace Telvonex.Net.Discovery
{
    /// <summary>
    /// How a device answered the parameter request of an HTTP range search.
    /// </summary>
    public enum HttpResponseCode
    {
        Ok,
        Unauthorized,
        DigestNotSupported
    }
}
