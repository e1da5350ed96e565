namespace Telvonex.Vapix.Param
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads VAPIX parameters of a device.
    /// </summary>
    public interface IParamClient
    {
        /// <summary>
        /// Returns the parameters the device gives of those asked, keyed by name.
        /// </summary>
        /// <exception cref="InvalidCredentialsException">The device refused the credentials.</exception>
        /// <exception cref="DigestNotSupportedException">Digest login was required and the device offers none.</exception>
        /// <exception cref="VapixException">Any other failure.</exception>
        Task<NameValueCollection> GetParametersAsync(VapixDevice device, UserGroup userGroup, IList<string> parameterNames, CancellationToken ct);
    }
}
