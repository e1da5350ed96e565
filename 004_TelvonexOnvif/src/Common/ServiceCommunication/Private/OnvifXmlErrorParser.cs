/*
 * Parses a SOAP 1.2 fault document into a SoapFault. It finds Fault elements in the SOAP envelope
 * namespace and returns the first one. From that fault it reads the Code value, up to two nested
 * Subcode values, the Reason text and the Detail text, each reached by walking a fixed element
 * path. A code written as "prefix:name" is split, and its prefix is resolved to a namespace using
 * the declarations in scope at that element. Malformed XML is rethrown as an OnvifException
 * wrapping the XmlException.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using JetBrains.Annotations;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    internal class OnvifXmlErrorParser : IOnvifXmlErrorParser
    {
        public SoapFault Parse(string onvifErrorXml)
        {
            try
            {
                // Select is lazy, so only the fault that First pulls is actually parsed.
                var soapFaults = XDocument.Parse(onvifErrorXml)
                                          .Descendants(SoapNamespace + "Fault")
                                          .Select(ParseSoapFault);

                // If the document has no Fault element, First throws InvalidOperationException,
                // which this catch does not translate. OnvifExceptions thrown by ParseSoapFault
                // also pass through unchanged.
                return soapFaults.First();
            }
            catch (XmlException xmlException)
            {
                throw new OnvifException("Failed to parse error XML.", xmlException);
            }
        }

        private static SoapFault ParseSoapFault([NotNull] XElement faultItem)
        {
            // Only the first Text child of Reason is read, so a fault with several language
            // variants of the reason yields the first one.
            XElement faultReason = GetElement(faultItem, "Reason", "Text");
            if (faultReason == null)
            {
                throw new OnvifException("Mandatory SOAP Fault Reason is missing.");
            }

            // Detail is optional, and casting a null element to string yields null.
            XElement faultDetail = GetElement(faultItem, "Detail", "Text");

            XElement code = GetElement(faultItem, "Code", "Value");
            if (code == null)
            {
                throw new OnvifException("SOAP Fault code is missing.");
            }

            XElement subCode = GetElement(faultItem, "Code", "Subcode", "Value");
            // Each extra name descends one level. The sub-subcode lives at
            // Code/Subcode/Subcode/Value, and either level may be absent, which gives null.
            XElement subSubCode = GetElement(faultItem, "Code", "Subcode", "Subcode", "Value");

            return new SoapFault(GetSoapFaultCode(code), GetSoapFaultCode(subCode), GetSoapFaultCode(subSubCode), (string)faultReason, (string)faultDetail);
        }

        private static SoapFaultCode GetSoapFaultCode(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            string value = (string)element;
            string ns = null;

            // For example, "p:Name" gives the prefix "p" and the value "Name". If p is not
            // declared, ns stays null. A value without a colon keeps a null namespace and is not
            // trimmed.
            int indexOf = value.IndexOf(':');
            if (indexOf > -1)
            {
                string prefix = value.Substring(0, indexOf);
                value = value.Substring(indexOf + 1).Trim();
                ns = element.GetNamespaceOfPrefix(prefix)?.ToString();
            }

            return new SoapFaultCode(value, ns);
        }

        [CanBeNull]
        private static XElement GetElement(XElement element, params string[] elementNames)
        {
            // Walks one child level per name and returns null as soon as a step is missing. All
            // names are looked up in the SOAP envelope namespace.
            XElement current = element;
            foreach (string elementName in elementNames)
            {
                if (current == null)
                {
                    return null;
                }
                current = current.Element(SoapNamespace + elementName);
            }
            return current;
        }

        private static readonly XNamespace SoapNamespace = XNamespace.Get("http://www.w3.org/2003/05/soap-envelope");
    }
}
