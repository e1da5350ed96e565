/*
 * Lists three security modes: none, HTTP digest or user name token.
 */
namespace Telvonex.Onvif.Common.ServiceCommunication
{
    public enum OnvifSecurityMode
    {
        None,
        HttpDigest,
        UserNameToken
    }
}
