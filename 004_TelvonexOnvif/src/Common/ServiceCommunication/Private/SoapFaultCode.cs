/*
 * Holds one SOAP fault code as a local name and a namespace; OnvifService matches authorization
 * faults on Name alone.
 */
using Telvonex.Core.Contracts;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    internal class SoapFaultCode
    {
        public SoapFaultCode(string name, string ns)
        {
            Parameter.RequiresNotNull(name);

            Name = name;
            Namespace = ns;
        }

        public string Name { get; }

        public string Namespace { get; }
    }
}
