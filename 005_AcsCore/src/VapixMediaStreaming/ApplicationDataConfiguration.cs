namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Describes an application data stream, such as metadata, to request from a camera.
    /// </summary>
    public class ApplicationDataConfiguration
    {
        /// <param name="applicationDataFormat">The kind of application data.</param>
        /// <param name="subscriptionFilters">Query text appended to the stream URL as is, so it must already be encoded.</param>
        public ApplicationDataConfiguration(ApplicationDataFormat applicationDataFormat, string subscriptionFilters = "")
        {
            ApplicationDataFormat = applicationDataFormat;
            SubscriptionFilters = subscriptionFilters;
        }

        public ApplicationDataFormat ApplicationDataFormat { get; private set; }

        public string SubscriptionFilters { get; private set; }
    }
}
