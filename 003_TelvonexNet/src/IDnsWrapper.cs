namespace Telvonex.Net
{
    using System.Net;

    /// <summary>
    /// Thin abstraction over DNS host lookup, which tests can replace.
    /// </summary>
    internal interface IDnsWrapper
    {
        /// <summary>
        /// Returns the host information of the address.
        /// </summary>
        IPHostEntry GetHostEntry(string address);
    }
}
