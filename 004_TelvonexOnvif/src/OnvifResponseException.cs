using System;
using System.ServiceModel;

namespace Telvonex.Onvif
{
    /// <summary>
    /// The device answered the call with a SOAP fault (or one of the faults the media service
    /// tells apart). The inner exception is the <see cref="FaultException"/> when there is one.
    /// </summary>
    public class OnvifResponseException : OnvifException
    {
        public OnvifResponseException(string message)
            : base(message)
        {
        }

        public OnvifResponseException(Exception innerException, string format, params object[] args)
            : base(innerException, format, args)
        {
        }

        public OnvifResponseException(FaultException faultException, FaultCode code, string reason, string detail)
            : base(faultException, "The device answered with a fault: {0}", reason)
        {
            Code = code;
            Reason = reason;
            Detail = detail;
        }

        public FaultCode Code { get; }

        public string Reason { get; }

        public string Detail { get; }
    }
}
