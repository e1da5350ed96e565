/*
 * Single received event, holding just the topic text of its notification.
 */
namespace Telvonex.Onvif.Events
{
    public class OnvifEvent
    {
        public OnvifEvent(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; private set; }
    }
}
