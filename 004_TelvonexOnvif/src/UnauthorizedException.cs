using System;

namespace Telvonex.Onvif
{
    /// <summary>
    /// The device refused the call's login (HTTP 401 or an authorization fault).
    /// </summary>
    public class UnauthorizedException : OnvifException
    {
        public UnauthorizedException(Exception innerException, string format, params object[] args)
            : base(innerException, format, args)
        {
        }
    }
}
