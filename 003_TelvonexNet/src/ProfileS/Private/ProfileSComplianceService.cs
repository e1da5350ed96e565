/*
 * Decides Profile S compliance by matching scopes. The asynchronous path fetches the device's
 * scopes through the ONVIF device service, and the other takes scopes already at hand. Both
 * compare each scope with one constant and ignore case.
 */
namespace Telvonex.Net.ProfileS.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Onvif;
    using Telvonex.Onvif.Devices;

    /// <summary>
    /// A device is Profile S compliant when one of its scopes is the Profile S streaming scope.
    /// </summary>
    internal class ProfileSComplianceService : IProfileSComplianceService
    {
        /// <summary>
        /// Compared ordinally with case ignored, so the same scope written in capitals still
        /// counts.
        /// </summary>
        private const string ProfileSScope = "onvif://www.onvif.org/Profile/Streaming";

        private readonly IOnvifDeviceService onvifDeviceService;

        public ProfileSComplianceService(IOnvifDeviceService onvifDeviceService)
        {
            this.onvifDeviceService = onvifDeviceService;
        }

        public async Task<bool> IsProfileSCompliantAsync(OnvifDevice device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            // Errors of the device request are not caught here and reach the caller.
            var scopes = await onvifDeviceService.GetScopesAsync(device, ct);
            return scopes.Any(IsProfileSScope);
        }

        public bool IsProfileSCompliant(IEnumerable<Uri> scopes)
        {
            // OriginalString keeps the scope exactly as announced, so the comparison does not
            // depend on how Uri formats it; an empty sequence gives false.
            return scopes.Any(scope => IsProfileSScope(scope.OriginalString));
        }

        private static bool IsProfileSScope(string scope)
        {
            return string.Equals(scope, ProfileSScope, StringComparison.OrdinalIgnoreCase);
        }
    }
}
