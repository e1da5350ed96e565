using System.Xml.Linq;

namespace Telvonex.Net.Ssdp.Private.Common
{
    internal static class XmlFileHelper
    {
        /// <summary>The document as text, with its XML declaration if it has one.</summary>
        public static string SerializeToXmlString(XDocument document)
        {
            return document.Declaration == null ? document.ToString() : document.Declaration + "\n" + document;
        }
    }
}
