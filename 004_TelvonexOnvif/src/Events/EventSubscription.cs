/*
 * Pairs the subscribed device with the endpoint reference returned for it, so later calls get both
 * credential and address.
 */
namespace Telvonex.Onvif.Events
{
    public class EventSubscription
    {
        public EventSubscription(OnvifDevice device, EndpointReference endpointReference)
        {
            Device = device;
            EndpointReference = endpointReference;
        }

        public OnvifDevice Device { get; private set; }
        public EndpointReference EndpointReference { get; private set; }
    }
}
