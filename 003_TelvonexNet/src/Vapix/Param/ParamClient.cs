/*
 * Fetches VAPIX parameters of a device. It builds a param.cgi list URL under the user group's
 * path, sends it with basic or digest credentials and parses the name=value answer, removing
 * "root." from each name. A 401 becomes DigestNotSupportedException when digest was wanted but the
 * device's challenges offer none, and InvalidCredentialsException otherwise; any other
 * WebException becomes VapixException. Cancelling aborts the request and ends in
 * OperationCanceledException, not a wrapped error.
 */
namespace Telvonex.Vapix.Param
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Lists parameters through param.cgi over HTTP, answering the device's basic or digest login.
    /// </summary>
    internal class ParamClient : IParamClient
    {
        private const string RootPrefix = "root.";
        /// <summary>
        /// In milliseconds, so 10 seconds.
        /// </summary>
        private const int RequestTimeout = 10000;

        public async Task<NameValueCollection> GetParametersAsync(VapixDevice device, UserGroup userGroup, IList<string> parameterNames, CancellationToken ct)
        {
            // Names are escaped and joined with commas; dots stay as they are, giving
            // group=Network.BootProto,Properties.System.SerialNumber.
            var uri = new Uri("http://" + device.Address + ":" + device.Port + "/telvonex-cgi/" + GetPathOf(userGroup) + "/param.cgi?action=list&group=" +
                              string.Join(",", parameterNames.Select(Uri.EscapeDataString)));
            var request = WebRequest.CreateHttp(uri);
            request.Timeout = RequestTimeout;
            // For digest, the credential cache offers the credentials only for the Digest scheme
            // at this URI; otherwise the plain credential answers whatever scheme the device asks
            // for.
            request.Credentials = device.SecurityMode == VapixSecurityMode.Digest
                ? new CredentialCache { { uri, "Digest", device.Credentials } }
                : (ICredentials)device.Credentials;

            string text;
            try
            {
                // The registration aborts the request on cancellation and is removed when the
                // block ends.
                using (ct.Register(request.Abort))
                using (var response = await request.GetResponseAsync().ConfigureAwait(false))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    text = await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }
            catch (WebException e)
            {
                // An abort caused by cancellation shows up as a WebException; this turns it back
                // into OperationCanceledException.
                ct.ThrowIfCancellationRequested();
                var response = e.Response as HttpWebResponse;
                if (response?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // GetValues gives null when there is no such header; the empty array then
                    // counts as offering no digest.
                    var challenges = response.Headers.GetValues("WWW-Authenticate") ?? new string[0];
                    if (device.SecurityMode == VapixSecurityMode.Digest && !challenges.Any(c => c.StartsWith("Digest", StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new DigestNotSupportedException(uri.Authority + " offers no digest login", innerException: e);
                    }

                    throw new InvalidCredentialsException(uri.Authority + " refused the credentials", innerException: e);
                }

                throw new VapixException("Parameter request to " + uri.Authority + " failed: " + e.Message, e);
            }

            return Parse(text);
        }

        private static string GetPathOf(UserGroup userGroup)
        {
            switch (userGroup)
            {
                case UserGroup.Viewer:
                    return "view";
                default:
                    // Viewer is the only group with a path; any other value throws.
                    throw new ArgumentOutOfRangeException(nameof(userGroup));
            }
        }

        /// <summary>
        /// Reads lines such as "root.Network.BootProto=dhcp"; error lines ("# Error: ...") are left out.
        /// </summary>
        private static NameValueCollection Parse(string text)
        {
            var parameters = new NameValueCollection();
            foreach (var line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = line.IndexOf('=');
                // Comment lines such as "# Error: ..." and lines with no '=' are skipped.
                if (line.StartsWith("#", StringComparison.Ordinal) || separator < 0)
                {
                    continue;
                }

                var name = line.Substring(0, separator);
                // "root.Network.BootProto=dhcp" is stored as Network.BootProto with the value
                // dhcp.
                if (name.StartsWith(RootPrefix, StringComparison.Ordinal))
                {
                    name = name.Substring(RootPrefix.Length);
                }

                // The value is everything after the first '=', including any further '='; a
                // repeated name replaces the earlier value.
                parameters[name] = line.Substring(separator + 1);
            }

            return parameters;
        }
    }
}
