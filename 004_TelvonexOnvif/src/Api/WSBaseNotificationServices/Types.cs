// The WS-BaseNotification types that Reference.cs names: the faults its operations declare and
// their request and response messages. Nothing in the library calls these operations, so the
// types carry no members.
namespace Telvonex.Onvif.Api.WSBaseNotificationServices
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    [XmlType(Namespace = "http://docs.oasis-open.org/wsrf/bf-2")]
    public partial class BaseFaultType
    {
    }

    public partial class ResourceUnknownFaultType : BaseFaultType
    {
    }

    public partial class InvalidFilterFaultType : BaseFaultType
    {
    }

    public partial class InvalidMessageContentExpressionFaultType : BaseFaultType
    {
    }

    public partial class InvalidProducerPropertiesExpressionFaultType : BaseFaultType
    {
    }

    public partial class InvalidTopicExpressionFaultType : BaseFaultType
    {
    }

    public partial class MultipleTopicsSpecifiedFaultType : BaseFaultType
    {
    }

    public partial class NoCurrentMessageOnTopicFaultType : BaseFaultType
    {
    }

    public partial class NotifyMessageNotSupportedFaultType : BaseFaultType
    {
    }

    public partial class PauseFailedFaultType : BaseFaultType
    {
    }

    public partial class ResumeFailedFaultType : BaseFaultType
    {
    }

    public partial class SubscribeCreationFailedFaultType : BaseFaultType
    {
    }

    public partial class TopicExpressionDialectUnknownFaultType : BaseFaultType
    {
    }

    public partial class TopicNotSupportedFaultType : BaseFaultType
    {
    }

    public partial class UnableToDestroyPullPointFaultType : BaseFaultType
    {
    }

    public partial class UnableToDestroySubscriptionFaultType : BaseFaultType
    {
    }

    public partial class UnableToGetMessagesFaultType : BaseFaultType
    {
    }

    public partial class UnacceptableInitialTerminationTimeFaultType : BaseFaultType
    {
    }

    public partial class UnacceptableTerminationTimeFaultType : BaseFaultType
    {
    }

    public partial class UnrecognizedPolicyRequestFaultType : BaseFaultType
    {
    }

    public partial class UnsupportedPolicyRequestFaultType : BaseFaultType
    {
    }

    [MessageContract(WrapperName = "Subscribe", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class SubscribeRequest
    {
    }

    [MessageContract(WrapperName = "SubscribeResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class SubscribeResponse
    {
    }

    [MessageContract(WrapperName = "GetCurrentMessage", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class GetCurrentMessageRequest
    {
    }

    [MessageContract(WrapperName = "GetCurrentMessageResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class GetCurrentMessageResponse
    {
    }

    [MessageContract(WrapperName = "GetMessages", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class GetMessagesRequest
    {
    }

    [MessageContract(WrapperName = "GetMessagesResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class GetMessagesResponse
    {
    }

    [MessageContract(WrapperName = "DestroyPullPoint", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class DestroyPullPointRequest
    {
    }

    [MessageContract(WrapperName = "DestroyPullPointResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class DestroyPullPointResponse
    {
    }

    [MessageContract(WrapperName = "Renew", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class RenewRequest
    {
    }

    [MessageContract(WrapperName = "RenewResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class RenewResponse
    {
    }

    [MessageContract(WrapperName = "Unsubscribe", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class UnsubscribeRequest
    {
    }

    [MessageContract(WrapperName = "UnsubscribeResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class UnsubscribeResponse
    {
    }

    [MessageContract(WrapperName = "PauseSubscription", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class PauseSubscriptionRequest
    {
    }

    [MessageContract(WrapperName = "PauseSubscriptionResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class PauseSubscriptionResponse
    {
    }

    [MessageContract(WrapperName = "ResumeSubscription", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class ResumeSubscriptionRequest
    {
    }

    [MessageContract(WrapperName = "ResumeSubscriptionResponse", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class ResumeSubscriptionResponse
    {
    }

    [MessageContract(WrapperName = "Notify", WrapperNamespace = "http://docs.oasis-open.org/wsn/b-2", IsWrapped = true)]
    public partial class Notify
    {
    }
}
