namespace Telvonex.Net.ProfileS
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Onvif;

    /// <summary>
    /// Tells whether a device conforms to ONVIF Profile S, read from the scopes it announces.
    /// </summary>
    public interface IProfileSComplianceService
    {
        /// <summary>
        /// Asks the device for its scopes. ONVIF exceptions (wrong credentials, faults) are passed
        /// on to the caller.
        /// </summary>
        Task<bool> IsProfileSCompliantAsync(OnvifDevice device, CancellationToken ct);

        /// <summary>
        /// Checks scopes that are already known, such as those of a WS-Discovery answer.
        /// </summary>
        bool IsProfileSCompliant(IEnumerable<Uri> scopes);
    }
}
