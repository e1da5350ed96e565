// Part of the camera stand-in: the camera's ONVIF web services (SOAP 1.2 over HTTP with digest
// login) at /onvif/device_service, /onvif/media_service, /onvif/event_service and
// /onvif/ptz_service, answering the operations the project's ONVIF client calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace CameraStandIn
{
    /// <summary>
    /// A SOAP fault the camera answers with: a sender fault goes out as HTTP 400, a receiver fault as 500.
    /// </summary>
    internal sealed class OnvifFault : Exception
    {
        public OnvifFault(bool sender, string subcode, string subsubcode, string reason)
            : base(reason)
        {
            Sender = sender;
            Subcode = subcode;
            Subsubcode = subsubcode;
        }

        public bool Sender { get; }

        public string Subcode { get; }

        public string Subsubcode { get; }

        public static OnvifFault InvalidArgVal(string subsubcode, string reason) => new OnvifFault(true, "InvalidArgVal", subsubcode, reason);
    }

    /// <summary>
    /// One SOAP request: the operation element of the body and the header elements.
    /// </summary>
    internal sealed class SoapRequest
    {
        public SoapRequest(XmlElement operation, XmlElement header)
        {
            Operation = operation;
            Header = header;
        }

        public XmlElement Operation { get; }

        public XmlElement Header { get; }

        public string Name => Operation.LocalName;

        /// <summary>
        /// The text of the first descendant element with this local name, or null.
        /// </summary>
        public string Value(string localName) => Find(Operation, localName)?.InnerText;

        public XmlElement Element(string localName) => Find(Operation, localName);

        public string HeaderValue(string localName) => Header == null ? null : Find(Header, localName)?.InnerText;

        public static XmlElement Find(XmlElement parent, string localName)
        {
            return parent.GetElementsByTagName(localName, "*").OfType<XmlElement>().FirstOrDefault();
        }
    }

    internal static class OnvifSoap
    {
        private const string SoapNamespace = "http://www.w3.org/2003/05/soap-envelope";

        private static readonly Dictionary<string, Func<SoapRequest, string>> Services = new Dictionary<string, Func<SoapRequest, string>>
        {
            { "/onvif/device_service", OnvifDeviceService.Answer },
            { "/onvif/media_service", OnvifMediaService.Answer },
            { "/onvif/event_service", OnvifEventService.Answer },
            { "/onvif/ptz_service", OnvifPtzService.Answer },
        };

        /// <summary>
        /// Answers a POST to one of the ONVIF services; every call needs the digest login.
        /// </summary>
        public static bool Handle(HttpRequest request, HttpConnection connection)
        {
            Func<SoapRequest, string> service;
            if (request.Method != "POST" || !Services.TryGetValue(request.Path, out service))
            {
                return false;
            }

            // Unlike a real ONVIF device, where the Core rules let pre-authentication calls such
            // as GetSystemDateAndTime through without credentials, this stub asks for the digest
            // login on every operation. A request that fails it still returns true, so no later
            // handler takes it.
            if (!connection.Authorize(request))
            {
                return true;
            }

            try
            {
                var document = new XmlDocument();
                document.Load(new System.IO.MemoryStream(request.Body));
                var namespaces = new XmlNamespaceManager(document.NameTable);
                namespaces.AddNamespace("s", SoapNamespace);
                var operation = document.SelectSingleNode("/s:Envelope/s:Body/*", namespaces) as XmlElement;
                var header = document.SelectSingleNode("/s:Envelope/s:Header", namespaces) as XmlElement;
                if (operation == null)
                {
                    throw new OnvifFault(true, "InvalidArgs", null, "The request holds no operation.");
                }

                var body = service(new SoapRequest(operation, header));
                if (body == null)
                {
                    throw new OnvifFault(false, "ActionNotSupported", null, "The operation " + operation.LocalName + " is not supported.");
                }

                Reply(connection, 200, "OK", body);
            }
            catch (XmlException e)
            {
                Reply(connection, 400, "Bad Request", FaultXml(new OnvifFault(true, "WellFormed", null, e.Message)));
            }
            catch (OnvifFault fault)
            {
                Reply(connection, fault.Sender ? 400 : 500, fault.Sender ? "Bad Request" : "Internal Server Error", FaultXml(fault));
            }

            return true;
        }

        /// <summary>
        /// An element with text content (escaped); attributes go in as written.
        /// </summary>
        public static string Text(string name, object value, string attributes = null)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is bool)
            {
                text = text.ToLowerInvariant();
            }

            return Element(name, SecurityElement.Escape(text), attributes);
        }

        /// <summary>
        /// An element around the given (already XML) content.
        /// </summary>
        public static string Element(string name, string content, string attributes = null)
        {
            var open = attributes == null ? name : name + " " + attributes;
            return "<" + open + ">" + content + "</" + name + ">";
        }

        public static string Attribute(string name, object value)
        {
            return name + "=\"" + SecurityElement.Escape(Convert.ToString(value, CultureInfo.InvariantCulture)) + "\"";
        }

        public static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        private static void Reply(HttpConnection connection, int status, string reason, string body)
        {
            var envelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                           + "<s:Envelope xmlns:s=\"" + SoapNamespace + "\""
                           + " xmlns:tt=\"http://www.onvif.org/ver10/schema\""
                           + " xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\""
                           + " xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\""
                           + " xmlns:tev=\"http://www.onvif.org/ver10/events/wsdl\""
                           + " xmlns:tptz=\"http://www.onvif.org/ver20/ptz/wsdl\""
                           + " xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\""
                           + " xmlns:wsa=\"http://www.w3.org/2005/08/addressing\""
                           + " xmlns:tns1=\"http://www.onvif.org/ver10/topics\">"
                           + "<s:Body>" + body + "</s:Body></s:Envelope>";
            connection.Respond(status, reason, "application/soap+xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope));
        }

        /// <summary>
        /// The fault declares the prefixes of its code values itself (Mono's WCF reads them only there).
        /// </summary>
        private static string FaultXml(OnvifFault fault)
        {
            var code = Text("s:Value", fault.Sender ? "s:Sender" : "s:Receiver");
            if (fault.Subcode != null)
            {
                var subsubcode = fault.Subsubcode == null ? string.Empty : Element("s:Subcode", Text("s:Value", "ter:" + fault.Subsubcode));
                code += Element("s:Subcode", Text("s:Value", "ter:" + fault.Subcode) + subsubcode);
            }

            return Element(
                "s:Fault",
                Element("s:Code", code) + Element("s:Reason", Text("s:Text", fault.Message, "xml:lang=\"en\"")),
                "xmlns:s=\"" + SoapNamespace + "\" xmlns:ter=\"http://www.onvif.org/ver10/error\"");
        }
    }
}
