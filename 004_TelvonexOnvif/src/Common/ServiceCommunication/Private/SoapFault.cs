/*
 * Holds a parsed SOAP fault: its code, subcode, sub-subcode, reason text and detail. Code and
 * reason pass through Parameter.RequiresNotNull on construction; subcode, sub-subcode and detail
 * may be null.
 */
using Telvonex.Core.Contracts;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    internal class SoapFault
    {
        public SoapFault(SoapFaultCode code, SoapFaultCode subCode, SoapFaultCode subSubCode, string reason, string detail)
        {
            Parameter.RequiresNotNull(code);
            Parameter.RequiresNotNull(reason);

            Code = code;
            SubCode = subCode;
            SubSubCode = subSubCode;
            Reason = reason;
            Detail = detail;
        }

        public SoapFaultCode Code { get; }

        public SoapFaultCode SubCode { get; }

        public SoapFaultCode SubSubCode { get; }

        public string Reason { get; }

        public string Detail { get; }
    }
}
