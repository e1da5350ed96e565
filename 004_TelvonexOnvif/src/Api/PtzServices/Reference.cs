// svcutil-style proxy of the ONVIF PTZ service (http://www.onvif.org/ver20/ptz/wsdl),
// holding only the operations the library calls.
namespace Telvonex.Onvif.Api.PtzServices
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// WCF builds the proxy from these attributes: Namespace is the namespace of each operation's
    /// wrapper element, and ConfigurationName is the contract name that a client endpoint in
    /// configuration must give to select this interface.
    /// </summary>
    [ServiceContract(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", ConfigurationName = "Telvonex.Onvif.Api.PtzServices.PTZ")]
    public interface PTZ
    {
        /// <summary>
        /// With ReplyAction "*", WCF accepts the reply whatever its Action header says.
        /// XmlSerializerFormat makes WCF use XmlSerializer, so the XmlType and XmlElement
        /// attributes on the types take effect. SupportFaults has SOAP faults read through
        /// XmlSerializer too.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetNodes", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetNodesResponse GetNodes(GetNodesRequest request);

        /// <summary>
        /// This is not a message contract, so WCF wraps the parameter in a GetNode element. The
        /// parameter name becomes the element name, which means renaming NodeToken changes the
        /// request. The returned node is read from an element named PTZNode.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetNode", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "PTZNode")]
        PTZNode GetNode(string NodeToken);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetConfigurations", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetConfigurationsResponse GetConfigurations(GetConfigurationsRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GetPresets", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetPresetsResponse GetPresets(GetPresetsRequest request);

        /// <summary>
        /// No value comes back, but the operation is not one-way. The call still waits for the
        /// device's reply, and a SOAP fault surfaces as an exception.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/GotoPreset", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void GotoPreset(string ProfileToken, string PresetToken, PTZSpeed Speed);

        /// <summary>
        /// WCF writes ProfileToken, Position and Speed as child elements in this declared order
        /// inside an AbsoluteMove wrapper.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/AbsoluteMove", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AbsoluteMove(string ProfileToken, PTZVector Position, PTZSpeed Speed);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/RelativeMove", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void RelativeMove(string ProfileToken, PTZVector Translation, PTZSpeed Speed);

        /// <summary>
        /// Unlike the moves above, this operation goes through message contracts, and the request
        /// class fixes the body order.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/ContinuousMove", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        ContinuousMoveResponse ContinuousMove(ContinuousMoveRequest request);

        [OperationContract(Action = "http://www.onvif.org/ver20/ptz/wsdl/Stop", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void Stop(string ProfileToken, bool PanTilt, bool Zoom);
    }

    [MessageContract(WrapperName = "GetNodes", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetNodesRequest
    {
    }

    [MessageContract(WrapperName = "GetNodesResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetNodesResponse
    {
        /// <summary>
        /// An XmlElement attribute on an array makes each node its own PTZNode element directly
        /// inside the response wrapper, with no array wrapper element around them.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        [XmlElement("PTZNode")]
        public PTZNode[] PTZNode;
    }

    [MessageContract(WrapperName = "GetConfigurations", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetConfigurationsRequest
    {
    }

    [MessageContract(WrapperName = "GetConfigurationsResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetConfigurationsResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        [XmlElement("PTZConfiguration")]
        public PTZConfiguration[] PTZConfiguration;
    }

    [MessageContract(WrapperName = "GetPresets", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetPresetsRequest
    {
        /// <summary>
        /// This is the only body member, so the request is a GetPresets element that holds one
        /// ProfileToken element.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        public string ProfileToken;

        /// <summary>
        /// A class that declares a constructor with arguments loses the implicit parameterless one,
        /// so the parameterless constructor is written out here.
        /// </summary>
        public GetPresetsRequest()
        {
        }

        public GetPresetsRequest(string ProfileToken)
        {
            this.ProfileToken = ProfileToken;
        }
    }

    [MessageContract(WrapperName = "GetPresetsResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class GetPresetsResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        [XmlElement("Preset")]
        public PTZPreset[] Preset;
    }

    [MessageContract(WrapperName = "ContinuousMove", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class ContinuousMoveRequest
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 0)]
        public string ProfileToken;

        /// <summary>
        /// Velocity reuses PTZSpeed, so it has the same PanTilt and Zoom shape as the Speed
        /// arguments of the other moves.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 1)]
        public PTZSpeed Velocity;

        /// <summary>
        /// Timeout is passed through unparsed and written as xs:duration text, for example "PT10S"
        /// for ten seconds. Nothing here checks its format.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver20/ptz/wsdl", Order = 2)]
        [XmlElement(DataType = "duration")]
        public string Timeout;

        public ContinuousMoveRequest()
        {
        }

        public ContinuousMoveRequest(string ProfileToken, PTZSpeed Velocity, string Timeout)
        {
            this.ProfileToken = ProfileToken;
            this.Velocity = Velocity;
            this.Timeout = Timeout;
        }
    }

    [MessageContract(WrapperName = "ContinuousMoveResponse", WrapperNamespace = "http://www.onvif.org/ver20/ptz/wsdl", IsWrapped = true)]
    public partial class ContinuousMoveResponse
    {
    }
}
