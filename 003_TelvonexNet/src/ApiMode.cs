/*
 * Lists the two API modes; the HTTP discovery code here passes Vapix.
 */
namespace Telvonex.Net
{
    public enum ApiMode
    {
        Vapix,
        Onvif
    }
}
