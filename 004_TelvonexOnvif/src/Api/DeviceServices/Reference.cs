// svcutil-style proxy of the ONVIF device service (http://www.onvif.org/ver10/device/wsdl),
// holding only the operations the library calls.
namespace Telvonex.Onvif.Api.DeviceServices
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// A client endpoint in configuration must name ConfigurationName as its contract to bind to
    /// this interface. Each operation sends its Action as the SOAP action. ReplyAction "*" lets the
    /// proxy take a reply whatever action it carries.
    /// </summary>
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/device/wsdl", ConfigurationName = "Telvonex.Onvif.Api.DeviceServices.Device")]
    public interface Device
    {
        /// <summary>
        /// XmlSerializerFormat makes the XmlSerializer write requests and read replies and SOAP
        /// faults. MessageParameter says the return value is read from the reply's Capabilities
        /// element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetServiceCapabilities", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Capabilities")]
        DeviceServiceCapabilities GetServiceCapabilities();

        /// <summary>
        /// The return value comes from the Manufacturer element, and each out parameter comes from
        /// the element named after it. Renaming a parameter therefore changes which element is
        /// read.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetDeviceInformation", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Manufacturer")]
        string GetDeviceInformation(out string Model, out string FirmwareVersion, out string SerialNumber, out string HardwareId);

        /// <summary>
        /// LogType is sent as an element of that name, and the result is read from the SystemLog
        /// element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetSystemLog", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "SystemLog")]
        SystemLog GetSystemLog(SystemLogType LogType);

        /// <summary>
        /// The request takes no arguments, so its body is an empty GetSystemSupportInformation
        /// element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetSystemSupportInformation", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "SupportInformation")]
        SupportInformation GetSystemSupportInformation();

        /// <summary>
        /// This operation takes and returns message contracts, so the request and reply bodies are
        /// laid out by the classes below, not by parameter names.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetScopes", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetScopesResponse GetScopes(GetScopesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetUsers", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetUsersResponse GetUsers(GetUsersRequest request);

        /// <summary>
        /// The categories to ask for travel inside GetCapabilitiesRequest, not as a plain
        /// parameter.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetCapabilities", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetNetworkInterfaces", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetNetworkInterfacesResponse GetNetworkInterfaces(GetNetworkInterfacesRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetNetworkProtocols", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetNetworkProtocolsResponse GetNetworkProtocols(GetNetworkProtocolsRequest request);

        /// <summary>
        /// The reply is read from the NetworkGateway element.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetNetworkDefaultGateway", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "NetworkGateway")]
        NetworkGateway GetNetworkDefaultGateway();

        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/GetRelayOutputs", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetRelayOutputsResponse GetRelayOutputs(GetRelayOutputsRequest request);

        /// <summary>
        /// A void operation still waits for the device's empty reply, so a SOAP fault reaches the
        /// caller as an exception. RelayOutputToken is written first and Properties second, in
        /// parameter order.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/SetRelayOutputSettings", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void SetRelayOutputSettings(string RelayOutputToken, RelayOutputSettings Properties);

        /// <summary>
        /// Both arguments are written as elements named after the parameters. The token must name a
        /// relay output, such as one returned by GetRelayOutputs.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/device/wsdl/SetRelayOutputState", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void SetRelayOutputState(string RelayOutputToken, RelayLogicalState LogicalState);
    }

    [MessageContract(WrapperName = "GetScopes", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetScopesRequest
    {
    }

    [MessageContract(WrapperName = "GetScopesResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetScopesResponse
    {
        /// <summary>
        /// XmlElement on an array writes each scope as its own Scopes element directly inside the
        /// wrapper, with no enclosing list element.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [XmlElement("Scopes")]
        public Scope[] Scopes;
    }

    [MessageContract(WrapperName = "GetUsers", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetUsersRequest
    {
    }

    [MessageContract(WrapperName = "GetUsersResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetUsersResponse
    {
        /// <summary>
        /// Same flat layout: three users arrive as three sibling User elements.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [XmlElement("User")]
        public User[] User;
    }

    [MessageContract(WrapperName = "GetCapabilities", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetCapabilitiesRequest
    {
        /// <summary>
        /// Each category becomes its own Category element. A null array writes none, so the request
        /// goes out as an empty GetCapabilities element.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [XmlElement("Category")]
        public CapabilityCategory[] Category;

        public GetCapabilitiesRequest()
        {
        }

        /// <summary>
        /// Fills the only body field in one step. The parameterless constructor leaves it null.
        /// </summary>
        public GetCapabilitiesRequest(CapabilityCategory[] Category)
        {
            this.Category = Category;
        }
    }

    [MessageContract(WrapperName = "GetCapabilitiesResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetCapabilitiesResponse
    {
        /// <summary>
        /// With no XmlElement name given, the element takes the field name, Capabilities.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        public Capabilities Capabilities;
    }

    [MessageContract(WrapperName = "GetNetworkInterfaces", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetNetworkInterfacesRequest
    {
    }

    [MessageContract(WrapperName = "GetNetworkInterfacesResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetNetworkInterfacesResponse
    {
        /// <summary>
        /// Flat list again: one NetworkInterfaces element per interface.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [XmlElement("NetworkInterfaces")]
        public NetworkInterface[] NetworkInterfaces;
    }

    [MessageContract(WrapperName = "GetNetworkProtocols", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetNetworkProtocolsRequest
    {
    }

    [MessageContract(WrapperName = "GetNetworkProtocolsResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetNetworkProtocolsResponse
    {
        /// <summary>
        /// One NetworkProtocols element per protocol, read straight from the wrapper.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [XmlElement("NetworkProtocols")]
        public NetworkProtocol[] NetworkProtocols;
    }

    [MessageContract(WrapperName = "GetRelayOutputs", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetRelayOutputsRequest
    {
    }

    [MessageContract(WrapperName = "GetRelayOutputsResponse", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
    public partial class GetRelayOutputsResponse
    {
        /// <summary>
        /// One RelayOutputs element per output. The tokens they carry are what
        /// SetRelayOutputSettings and SetRelayOutputState take.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/device/wsdl", Order = 0)]
        [XmlElement("RelayOutputs")]
        public RelayOutput[] RelayOutputs;
    }
}
