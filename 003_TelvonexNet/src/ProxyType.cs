/*
 * Lists three proxy settings: None, Manual and IE.
 */
namespace Telvonex.Net
{
    public enum ProxyType
    {
        None,
        Manual,
        IE
    }
}
