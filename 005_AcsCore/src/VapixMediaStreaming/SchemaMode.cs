namespace AcsCore.VapixMediaStreaming
{
    /// <summary>
    /// Represents a schema constraining the URL.
    /// </summary>
    public enum SchemaMode
    {
        /// <summary>
        /// Unsecured HTTP.
        /// </summary>
        Http,
        /// <summary>
        /// Secured HTTPS.
        /// </summary>
        Https,
    }
}
