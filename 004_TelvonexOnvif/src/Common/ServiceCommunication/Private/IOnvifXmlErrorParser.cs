/*
 * Parses an ONVIF error XML string into a SoapFault.
 */
namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    internal interface IOnvifXmlErrorParser
    {
        SoapFault Parse(string onvifErrorXml);
    }
}
