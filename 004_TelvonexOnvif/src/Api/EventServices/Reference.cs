// svcutil-style proxy of the ONVIF event service (http://www.onvif.org/ver10/events/wsdl): the
// pull-point subscription the library creates and reads, holding only the operations it calls.
namespace Telvonex.Onvif.Api.EventServices
{
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// This contract is called at the event service address. The SubscriptionReference it returns
    /// is the endpoint reference of the new subscription, where the PullPointSubscription calls
    /// below are meant to go.
    /// </summary>
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/events/wsdl", ConfigurationName = "Telvonex.Onvif.Api.EventServices.EventPortType")]
    public interface EventPortType
    {
        /// <summary>
        /// All arguments travel inside CreatePullPointSubscriptionRequest, whose field order fixes
        /// the element order of the body.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionRequest", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        CreatePullPointSubscriptionResponse CreatePullPointSubscription(CreatePullPointSubscriptionRequest request);
    }

    /// <summary>
    /// These calls need a subscription created first through EventPortType.
    /// </summary>
    [ServiceContract(Namespace = "http://www.onvif.org/ver10/events/wsdl", ConfigurationName = "Telvonex.Onvif.Api.EventServices.PullPointSubscription")]
    public interface PullPointSubscription
    {
        /// <summary>
        /// Timeout and MessageLimit in the request bound how long the device may wait and how many
        /// messages one reply may hold.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        PullMessagesResponse PullMessages(PullMessagesRequest request);

        /// <summary>
        /// Takes no arguments and returns nothing, but still waits for the device's reply, so a
        /// fault surfaces to the caller.
        /// </summary>
        [OperationContract(Action = "http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRequest", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        void SetSynchronizationPoint();
    }

    [MessageContract(WrapperName = "CreatePullPointSubscription", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
    public partial class CreatePullPointSubscriptionRequest
    {
        /// <summary>
        /// Order values fix the element order inside the wrapper: Filter, then
        /// InitialTerminationTime, then SubscriptionPolicy, then any extra elements.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 0)]
        public FilterType Filter;

        /// <summary>
        /// IsNullable makes a null value go out as an element marked nil rather than being left
        /// out.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 1)]
        [XmlElement(IsNullable = true)]
        public string InitialTerminationTime;

        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 2)]
        public CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy;

        /// <summary>
        /// XmlAnyElement carries extension elements as raw XML, written after the named members.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 3)]
        [XmlAnyElement]
        public XmlElement[] Any;

        public CreatePullPointSubscriptionRequest()
        {
        }

        /// <summary>
        /// Sets all four body fields at once. Any of them may be null, and only
        /// InitialTerminationTime is then still written, as a nil element.
        /// </summary>
        public CreatePullPointSubscriptionRequest(FilterType Filter, string InitialTerminationTime, CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy, XmlElement[] Any)
        {
            this.Filter = Filter;
            this.InitialTerminationTime = InitialTerminationTime;
            this.SubscriptionPolicy = SubscriptionPolicy;
            this.Any = Any;
        }
    }

    [MessageContract(WrapperName = "CreatePullPointSubscriptionResponse", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
    public partial class CreatePullPointSubscriptionResponse
    {
        /// <summary>
        /// The reply's only field. It is the endpoint reference of the created subscription.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 0)]
        public EndpointReferenceType SubscriptionReference;
    }

    [MessageContract(WrapperName = "PullMessages", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
    public partial class PullMessagesRequest
    {
        /// <summary>
        /// Held as text in xs:duration form and not parsed by the proxy. For example, "PT10S" means
        /// ten seconds.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 0)]
        [XmlElement(DataType = "duration")]
        public string Timeout;

        /// <summary>
        /// A value type, so it is always written. An unset request sends 0.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 1)]
        public int MessageLimit;

        /// <summary>
        /// Extension elements, written after Timeout and MessageLimit.
        /// </summary>
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 2)]
        [XmlAnyElement]
        public XmlElement[] Any;

        public PullMessagesRequest()
        {
        }

        /// <summary>
        /// Fills the three body fields in their Order sequence.
        /// </summary>
        public PullMessagesRequest(string Timeout, int MessageLimit, XmlElement[] Any)
        {
            this.Timeout = Timeout;
            this.MessageLimit = MessageLimit;
            this.Any = Any;
        }
    }

    [MessageContract(WrapperName = "PullMessagesResponse", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
    public partial class PullMessagesResponse
    {
        /// <summary>
        /// This namespace differs from the wrapper's, so the messages are matched as
        /// NotificationMessage elements of the notification namespace, not the event service one.
        /// Each message is a separate sibling element.
        /// </summary>
        [MessageBodyMember(Namespace = "http://docs.oasis-open.org/wsn/b-2", Order = 0)]
        [XmlElement("NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
        public NotificationMessageHolderType[] NotificationMessage;
    }
}
