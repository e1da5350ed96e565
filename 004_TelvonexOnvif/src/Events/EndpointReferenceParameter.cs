/*
 * One endpoint reference parameter, built from an XML element's local name, inner text and
 * namespace URI; only the constructor sets its values.
 */
namespace Telvonex.Onvif.Events
{
    public class EndpointReferenceParameter
    {
        public EndpointReferenceParameter(string name, string value, string parameterNamespace)
        {
            Name = name;
            Value = value;
            ParameterNamespace = parameterNamespace;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
        public string ParameterNamespace { get; private set; }
    }
}
