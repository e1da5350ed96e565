/*
 * Signals a host name that cannot be resolved; DnsLookup passes the SocketException as inner when
 * there is one.
 */
using System;

namespace Telvonex.Net
{
    public class ResolveHostNameException : Exception
    {
        public ResolveHostNameException(string message, Exception innerException = null) : base(message, innerException)
        {

        }
    }
}
