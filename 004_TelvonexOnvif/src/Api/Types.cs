// svcutil-style types of the ONVIF schema (tt), and of the WS-Addressing / WS-BaseNotification
// schemas, holding only the members the library uses.
namespace Telvonex.Onvif.Api
{
    using System.Xml;
    using System.Xml.Serialization;

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class DeviceEntity
    {
        /// <summary>
        /// XmlAttribute makes token an attribute of the element rather than a child element.
        /// NetworkInterface, RelayOutput, VideoSource, AudioSource, AudioOutput and PTZNode inherit
        /// it.
        /// </summary>
        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class ConfigurationEntity
    {
        /// <summary>
        /// Name and UseCount are child elements of every derived configuration. XmlSerializer
        /// writes base-class members before a derived class's own, so Name and UseCount come
        /// before, for example, SourceToken.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// UseCount is a plain int with no Specified flag. It is therefore always written, and it
        /// reads as 0 when the element is absent.
        /// </summary>
        public int UseCount { get; set; }

        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class ExtensibleDocumented
    {
        public string Documentation { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class MessageDescription
    {
        /// <summary>
        /// IsProperty has no Specified flag either, so the attribute is always written as true or
        /// false, and it reads as false when absent.
        /// </summary>
        [XmlAttribute]
        public bool IsProperty { get; set; }
    }

    // Device management

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Capabilities
    {
        /// <summary>
        /// Each capability group is a class reference. A group the device leaves out stays null
        /// after reading, so callers must check it before using its XAddr.
        /// </summary>
        public AnalyticsCapabilities Analytics { get; set; }

        public DeviceCapabilities Device { get; set; }

        public EventCapabilities Events { get; set; }

        public ImagingCapabilities Imaging { get; set; }

        public MediaCapabilities Media { get; set; }

        public PTZCapabilities PTZ { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AnalyticsCapabilities
    {
        /// <summary>
        /// DataType anyURI writes and reads the address as plain text. It stays a string and is
        /// never parsed into a Uri.
        /// </summary>
        [XmlElement(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class DeviceCapabilities
    {
        [XmlElement(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class EventCapabilities
    {
        [XmlElement(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class ImagingCapabilities
    {
        [XmlElement(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class MediaCapabilities
    {
        [XmlElement(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZCapabilities
    {
        [XmlElement(DataType = "anyURI")]
        public string XAddr { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Scope
    {
        /// <summary>
        /// ScopeDef is an enum with no Specified flag, so it is always written. A missing element
        /// leaves it at its default, Fixed, the first member.
        /// </summary>
        public ScopeDefinition ScopeDef { get; set; }

        [XmlElement(DataType = "anyURI")]
        public string ScopeItem { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes enum members by their identifiers, so these names are the wire values,
    /// and renaming one breaks both reading and writing.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum ScopeDefinition
    {
        Fixed,

        Configurable,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class User
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public UserLevel UserLevel { get; set; }
    }

    /// <summary>
    /// The first member is the default value. A User read without a UserLevel element therefore
    /// ends up as Administrator.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum UserLevel
    {
        Administrator,

        Operator,

        User,

        Anonymous,

        Extended,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterface : DeviceEntity
    {
        public bool Enabled { get; set; }

        public NetworkInterfaceInfo Info { get; set; }

        public IPv4NetworkInterface IPv4 { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class NetworkInterfaceInfo
    {
        public string Name { get; set; }

        public string HwAddress { get; set; }

        public int MTU { get; set; }

        /// <summary>
        /// This follows XmlSerializer's Specified convention. MTU is written only when this flag is
        /// true, and reading sets the flag when an MTU element is present. An MTU of 0 with the
        /// flag false thus means no MTU was sent.
        /// </summary>
        [XmlIgnore]
        public bool MTUSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IPv4NetworkInterface
    {
        public bool Enabled { get; set; }

        public IPv4Configuration Config { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IPv4Configuration
    {
        /// <summary>
        /// Each manual address is its own repeated Manual element with no wrapper, whereas FromDHCP
        /// is a single element.
        /// </summary>
        [XmlElement("Manual")]
        public PrefixedIPv4Address[] Manual { get; set; }

        public PrefixedIPv4Address FromDHCP { get; set; }

        /// <summary>
        /// DHCP has no Specified flag, so it is always written, and a missing element reads as
        /// false.
        /// </summary>
        public bool DHCP { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PrefixedIPv4Address
    {
        /// <summary>
        /// DataType token keeps the address as an xs:token string; it is not parsed into an address
        /// type.
        /// </summary>
        [XmlElement(DataType = "token")]
        public string Address { get; set; }

        public int PrefixLength { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class NetworkGateway
    {
        /// <summary>
        /// Each gateway address is its own IPv4Address or IPv6Address element, repeated directly in
        /// NetworkGateway.
        /// </summary>
        [XmlElement("IPv4Address", DataType = "token")]
        public string[] IPv4Address { get; set; }

        [XmlElement("IPv6Address", DataType = "token")]
        public string[] IPv6Address { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class NetworkProtocol
    {
        public NetworkProtocolType Name { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Port repeats once per number, so a protocol listening on two ports reads as a
        /// two-element array.
        /// </summary>
        [XmlElement("Port")]
        public int[] Port { get; set; }
    }

    /// <summary>
    /// The names are written as they stand, so the wire text is exactly HTTP, HTTPS or RTSP.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum NetworkProtocolType
    {
        HTTP,

        HTTPS,

        RTSP,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class SupportInformation
    {
        public string String { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class SystemLog
    {
        public string String { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum SystemLogType
    {
        System,

        Access,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/device/wsdl")]
    public partial class DeviceServiceCapabilities
    {
        /// <summary>
        /// Security is typed by SecurityCapabilities1, which maps to the SecurityCapabilities type
        /// of the device namespace rather than anything in tt.
        /// </summary>
        public SecurityCapabilities1 Security { get; set; }
    }

    [XmlType(TypeName = "SecurityCapabilities", Namespace = "http://www.onvif.org/ver10/device/wsdl")]
    public partial class SecurityCapabilities1
    {
        /// <summary>
        /// HttpDigest is written only when HttpDigestSpecified is true. After reading, a false
        /// HttpDigest with a false flag means the attribute was absent, not that it was sent as
        /// false.
        /// </summary>
        [XmlAttribute]
        public bool HttpDigest { get; set; }

        [XmlIgnore]
        public bool HttpDigestSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class RelayOutput : DeviceEntity
    {
        public RelayOutputSettings Properties { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class RelayOutputSettings
    {
        public RelayMode Mode { get; set; }

        /// <summary>
        /// DelayTime is kept as xs:duration text, such as "PT1S", and is never converted to a
        /// TimeSpan here.
        /// </summary>
        [XmlElement(DataType = "duration")]
        public string DelayTime { get; set; }

        public RelayIdleState IdleState { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum RelayMode
    {
        Monostable,

        Bistable,
    }

    /// <summary>
    /// Enum names are written as is, so the lower-case spelling is the wire value. An absent
    /// IdleState reads as closed, the first member.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum RelayIdleState
    {
        closed,

        open,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum RelayLogicalState
    {
        active,

        inactive,
    }

    // Media

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Profile
    {
        public string Name { get; set; }

        public VideoSourceConfiguration VideoSourceConfiguration { get; set; }

        public AudioSourceConfiguration AudioSourceConfiguration { get; set; }

        public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }

        public AudioEncoderConfiguration AudioEncoderConfiguration { get; set; }

        [XmlAttribute]
        public string token { get; set; }

        /// <summary>
        /// The @ escapes the C# keyword fixed, and the attribute on the wire is named fixed. It is
        /// written only when fixedSpecified is true, and reading sets fixedSpecified when the
        /// attribute is present.
        /// </summary>
        [XmlAttribute]
        public bool @fixed { get; set; }

        [XmlIgnore]
        public bool fixedSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoSource : DeviceEntity
    {
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioSource : DeviceEntity
    {
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioOutput : DeviceEntity
    {
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoSourceConfiguration : ConfigurationEntity
    {
        /// <summary>
        /// SourceToken is written after the Name and UseCount inherited from ConfigurationEntity.
        /// </summary>
        public string SourceToken { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioSourceConfiguration : ConfigurationEntity
    {
        public string SourceToken { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class AudioEncoderConfiguration : ConfigurationEntity
    {
        public AudioEncoding Encoding { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoEncoderConfiguration : ConfigurationEntity
    {
        public VideoEncoding Encoding { get; set; }

        public VideoResolution Resolution { get; set; }

        /// <summary>
        /// Quality is a float element with no Specified flag, so it is always written and reads as
        /// 0 when absent.
        /// </summary>
        public float Quality { get; set; }

        public VideoRateControl RateControl { get; set; }

        public Mpeg4Configuration MPEG4 { get; set; }

        public H264Configuration H264 { get; set; }

        public MulticastConfiguration Multicast { get; set; }

        /// <summary>
        /// SessionTimeout is xs:duration text kept as a string, in the same way as DelayTime.
        /// </summary>
        [XmlElement(DataType = "duration")]
        public string SessionTimeout { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum VideoEncoding
    {
        JPEG,

        MPEG4,

        H264,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoResolution
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoRateControl
    {
        public int FrameRateLimit { get; set; }

        public int EncodingInterval { get; set; }

        public int BitrateLimit { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Mpeg4Configuration
    {
        public int GovLength { get; set; }

        public Mpeg4Profile Mpeg4Profile { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum Mpeg4Profile
    {
        SP,

        ASP,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class H264Configuration
    {
        public int GovLength { get; set; }

        public H264Profile H264Profile { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class MulticastConfiguration
    {
        /// <summary>
        /// Address is a nested IPAddress element and stays null when the multicast block has none.
        /// </summary>
        public IPAddress Address { get; set; }

        public int Port { get; set; }

        public int TTL { get; set; }

        public bool AutoStart { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IPAddress
    {
        /// <summary>
        /// Type has no Specified flag, so a missing element reads as IPv4, the first IPType member.
        /// </summary>
        public IPType Type { get; set; }

        [XmlElement(DataType = "token")]
        public string IPv4Address { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum IPType
    {
        IPv4,

        IPv6,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class VideoEncoderConfigurationOptions
    {
        /// <summary>
        /// Each of JPEG, MPEG4 and H264 stays null when the device sends no options for that
        /// encoding.
        /// </summary>
        public IntRange QualityRange { get; set; }

        public JpegOptions JPEG { get; set; }

        public Mpeg4Options MPEG4 { get; set; }

        public H264Options H264 { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class IntRange
    {
        public int Min { get; set; }

        public int Max { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class JpegOptions
    {
        /// <summary>
        /// Every available resolution is its own ResolutionsAvailable element, with Width and
        /// Height as child elements.
        /// </summary>
        [XmlElement("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }

        public IntRange FrameRateRange { get; set; }

        public IntRange EncodingIntervalRange { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Mpeg4Options
    {
        [XmlElement("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }

        public IntRange GovLengthRange { get; set; }

        public IntRange FrameRateRange { get; set; }

        public IntRange EncodingIntervalRange { get; set; }

        /// <summary>
        /// Each supported profile is a repeated element whose text is an Mpeg4Profile name, SP or
        /// ASP.
        /// </summary>
        [XmlElement("Mpeg4ProfilesSupported")]
        public Mpeg4Profile[] Mpeg4ProfilesSupported { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class H264Options
    {
        [XmlElement("ResolutionsAvailable")]
        public VideoResolution[] ResolutionsAvailable { get; set; }

        public IntRange GovLengthRange { get; set; }

        public IntRange FrameRateRange { get; set; }

        public IntRange EncodingIntervalRange { get; set; }

        [XmlElement("H264ProfilesSupported")]
        public H264Profile[] H264ProfilesSupported { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class StreamSetup
    {
        public StreamType Stream { get; set; }

        public Transport Transport { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum StreamType
    {
        /// <summary>
        /// XmlEnum maps this member to the wire text RTP-Unicast, because a hyphen cannot appear in
        /// a C# identifier. Reading that text gives back RTPUnicast.
        /// </summary>
        [XmlEnum("RTP-Unicast")]
        RTPUnicast,

        [XmlEnum("RTP-Multicast")]
        RTPMulticast,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Transport
    {
        public TransportProtocol Protocol { get; set; }
    }

    /// <summary>
    /// Members are written by name, and a missing Protocol element reads as UDP, the first member.
    /// </summary>
    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public enum TransportProtocol
    {
        UDP,

        TCP,

        RTSP,

        HTTP,
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class MediaUri
    {
        [XmlElement(DataType = "anyURI")]
        public string Uri { get; set; }
    }

    [XmlType(TypeName = "Capabilities", Namespace = "http://www.onvif.org/ver10/media/wsdl")]
    public partial class Capabilities4
    {
        /// <summary>
        /// This property belongs to the media namespace type named Capabilities in XML. The C# name
        /// Capabilities4 keeps it apart from the tt Capabilities class above.
        /// </summary>
        public ProfileCapabilities ProfileCapabilities { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/media/wsdl")]
    public partial class ProfileCapabilities
    {
        [XmlAttribute]
        public int MaximumNumberOfProfiles { get; set; }

        /// <summary>
        /// MaximumNumberOfProfiles is written only when this flag is true, and reading sets the
        /// flag when the attribute is present, which tells a real 0 apart from an absent value.
        /// </summary>
        [XmlIgnore]
        public bool MaximumNumberOfProfilesSpecified { get; set; }
    }

    // PTZ

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZNode : DeviceEntity
    {
        /// <summary>
        /// Name is a child element, and the token inherited from DeviceEntity is an attribute.
        /// </summary>
        public string Name { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZConfiguration : ConfigurationEntity
    {
        public string NodeToken { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZPreset
    {
        public string Name { get; set; }

        /// <summary>
        /// PTZPreset does not derive from DeviceEntity, but it declares the same token attribute
        /// itself.
        /// </summary>
        [XmlAttribute]
        public string token { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZVector
    {
        /// <summary>
        /// PTZVector and PTZSpeed have identical members. A PanTilt or Zoom left null is omitted
        /// when writing, so a request can carry only one of them.
        /// </summary>
        public Vector2D PanTilt { get; set; }

        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class PTZSpeed
    {
        public Vector2D PanTilt { get; set; }

        public Vector1D Zoom { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Vector2D
    {
        /// <summary>
        /// x and y are float attributes without Specified flags, so both are always written. A
        /// Vector2D with x 0.5 and y 0 becomes PanTilt x="0.5" y="0".
        /// </summary>
        [XmlAttribute]
        public float x { get; set; }

        [XmlAttribute]
        public float y { get; set; }
    }

    [XmlType(Namespace = "http://www.onvif.org/ver10/schema")]
    public partial class Vector1D
    {
        /// <summary>
        /// Vector1D carries a single float attribute named x, which is always written.
        /// </summary>
        [XmlAttribute]
        public float x { get; set; }
    }

    // Events (WS-BaseNotification, WS-Addressing)

    [XmlType(Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public partial class FilterType
    {
        /// <summary>
        /// XmlAnyElement gathers every child element as a raw XmlElement, so the filter's contents
        /// are built and read as plain XML rather than as typed members.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.onvif.org/ver10/events/wsdl")]
    public partial class CreatePullPointSubscriptionSubscriptionPolicy
    {
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
    public partial class EndpointReferenceType
    {
        /// <summary>
        /// Address and ReferenceParameters are WS-Addressing elements, and each stays null when the
        /// reference omits it.
        /// </summary>
        public AttributedURIType Address { get; set; }

        public ReferenceParametersType ReferenceParameters { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
    public partial class AttributedURIType
    {
        /// <summary>
        /// XmlText makes the URI the element's own text content rather than a child element.
        /// </summary>
        [XmlText(DataType = "anyURI")]
        public string Value { get; set; }
    }

    [XmlType(Namespace = "http://www.w3.org/2005/08/addressing")]
    public partial class ReferenceParametersType
    {
        /// <summary>
        /// The parameters stay raw XmlElement nodes, each keeping its own name and namespace.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Any { get; set; }
    }

    [XmlType(Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public partial class NotificationMessageHolderType
    {
        public TopicExpressionType Topic { get; set; }
    }

    [XmlType(Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public partial class TopicExpressionType
    {
        /// <summary>
        /// XmlText together with XmlAnyElement on an XmlNode array keeps mixed content. The text of
        /// a topic expression arrives as text nodes and any child elements as XmlElement nodes, in
        /// document order.
        /// </summary>
        [XmlText]
        [XmlAnyElement]
        public XmlNode[] Any { get; set; }

        /// <summary>
        /// Dialect is an anyURI attribute kept as an unparsed string.
        /// </summary>
        [XmlAttribute(DataType = "anyURI")]
        public string Dialect { get; set; }
    }
}
