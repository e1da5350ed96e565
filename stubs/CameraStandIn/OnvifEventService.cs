// Part of the camera stand-in: the ONVIF event service with pull-point subscriptions. A new
// subscription (and a synchronization point) queues the current state of the camera's properties;
// each PullMessages hands out what is queued.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using static CameraStandIn.OnvifSoap;

namespace CameraStandIn
{
    /// <summary>
    /// Keeps one queue per subscription id, filled with two fixed property messages on creation and
    /// on each synchronization point, and drained by PullMessages.
    /// </summary>
    internal static class OnvifEventService
    {
        private const string ReferenceNamespace = "urn:camera-stand-in:events";

        private static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> Subscriptions = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

        private static int lastSubscription;

        public static string Answer(SoapRequest request)
        {
            switch (request.Name)
            {
                case "CreatePullPointSubscription":
                    var id = Interlocked.Increment(ref lastSubscription).ToString(CultureInfo.InvariantCulture);
                    var queue = new ConcurrentQueue<string>();
                    QueueProperties(queue);
                    Subscriptions[id] = queue;
                    var reference = Text("wsa:Address", Program.Settings.BaseUrl + "/onvif/event_service")
                                    + Element("wsa:ReferenceParameters", Text("sis:SubscriptionId", id, "xmlns:sis=\"" + ReferenceNamespace + "\""));
                    // TerminationTime equals CurrentTime rather than a future time, and no
                    // requested filter or termination time is read.
                    return Element(
                        "tev:CreatePullPointSubscriptionResponse",
                        Element("tev:SubscriptionReference", reference) + Text("wsnt:CurrentTime", Now) + Text("wsnt:TerminationTime", Now));
                case "PullMessages":
                    var messages = Subscription(request);
                    var limit = int.Parse(request.Value("MessageLimit") ?? "1", CultureInfo.InvariantCulture);
                    var pulled = new List<string>();
                    string message;
                    // Returns at once with at most MessageLimit queued messages (1 if absent),
                    // instead of waiting up to the Timeout for new ones.
                    while (pulled.Count < limit && messages.TryDequeue(out message))
                    {
                        pulled.Add(message);
                    }

                    return Element("tev:PullMessagesResponse", Text("tev:CurrentTime", Now) + Text("tev:TerminationTime", Now) + string.Concat(pulled));
                case "SetSynchronizationPoint":
                    QueueProperties(Subscription(request));
                    return Element("tev:SetSynchronizationPointResponse", string.Empty);
                default:
                    return null;
            }
        }

        private static ConcurrentQueue<string> Subscription(SoapRequest request)
        {
            ConcurrentQueue<string> queue;
            var id = request.HeaderValue("SubscriptionId");
            if (id == null || !Subscriptions.TryGetValue(id, out queue))
            {
                throw OnvifFault.InvalidArgVal("ResourceUnknown", "No such subscription.");
            }

            return queue;
        }

        /// <summary>
        /// The initial state of each property event of the camera: motion on the video source and
        /// the relay output.
        /// </summary>
        private static void QueueProperties(ConcurrentQueue<string> queue)
        {
            queue.Enqueue(PropertyMessage("tns1:VideoSource/MotionAlarm", "Source", CameraState.VideoSourceToken, "State", "false"));
            // Always "inactive", whatever SetRelayOutputState stored.
            queue.Enqueue(PropertyMessage("tns1:Device/Trigger/Relay", "RelayToken", "RelayOutput_1", "LogicalState", "inactive"));
        }

        private static string PropertyMessage(string topic, string sourceName, string sourceValue, string dataName, string dataValue)
        {
            var message = Element(
                "tt:Message",
                Element("tt:Source", Element("tt:SimpleItem", string.Empty, Attribute("Name", sourceName) + " " + Attribute("Value", sourceValue)))
                + Element("tt:Data", Element("tt:SimpleItem", string.Empty, Attribute("Name", dataName) + " " + Attribute("Value", dataValue))),
                Attribute("UtcTime", Now) + " PropertyOperation=\"Initialized\"");
            return Element(
                "wsnt:NotificationMessage",
                Text("wsnt:Topic", topic, "Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\"") + Element("wsnt:Message", message));
        }
    }
}
