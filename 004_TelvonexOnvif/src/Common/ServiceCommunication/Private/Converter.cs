/*
 * Turns a parsed SOAP fault into a chain of nested FaultCode objects. The top-level code wraps the
 * subcode, and the subcode wraps the sub-subcode. The chain is built from the innermost level
 * outward and stops at the first level that is null.
 */
using System.ServiceModel;
using Telvonex.Core.Contracts;
using JetBrains.Annotations;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    internal static class Converter
    {
        /// <summary>
        /// Converts <see cref="SoapFault"/> to <see cref="FaultCode"/>.
        /// </summary>
        /// <param name="soapFault">The SOAP fault.</param>
        /// <returns>The <see cref="FaultCode"/>.</returns>
        [NotNull]
        public static FaultCode ConvertToFaultCode([NotNull] SoapFault soapFault)
        {
            Parameter.RequiresNotNull(soapFault);

            // The sub-subcode is read only when a subcode is present. A fault that has a
            // sub-subcode but no subcode therefore yields just the top-level code.
            if (soapFault.SubCode == null)
            {
                return ConvertToFaultCode(soapFault.Code);
            }

            if (soapFault.SubSubCode == null)
            {
                return ConvertToFaultCode(soapFault.Code, ConvertToFaultCode(soapFault.SubCode));
            }

            return ConvertToFaultCode(soapFault.Code, ConvertToFaultCode(soapFault.SubCode, ConvertToFaultCode(soapFault.SubSubCode)));
        }

        /// <summary>
        /// With no subCode argument, the result is a leaf with a null subcode, which ends the
        /// chain.
        /// </summary>
        private static FaultCode ConvertToFaultCode(SoapFaultCode faultCode, FaultCode subCode = null)
        {
            return new FaultCode(faultCode.Name, faultCode.Namespace, subCode);
        }
    }
}
