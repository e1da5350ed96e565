/*
 * Runs a delegate against a client of type T aimed at a given url with credentials and a
 * cancellation token; overloads differ in returning a result and in passing endpoint reference
 * parameters.
 */
namespace Telvonex.Onvif.Common.ServiceCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Onvif.Events;

    internal interface IOnvifService<T>
    {
        Task<TResult> CallAsync<TResult>(Func<T, TResult> function, Uri url, NetworkCredential credentials, CancellationToken ct);

        Task CallAsync(Action<T> action, Uri url, NetworkCredential credentials, CancellationToken ct);

        /// <summary>
        /// Like the first overload, but also carries a read-only list of endpoint reference
        /// parameters for the call.
        /// </summary>
        Task<TResult> CallAsync<TResult>(
            Func<T, TResult> function, Uri url, NetworkCredential credentials, IReadOnlyList<EndpointReferenceParameter> referenceParameters, CancellationToken ct);

        Task CallAsync(Action<T> action, Uri url, NetworkCredential credentials, IReadOnlyList<EndpointReferenceParameter> referenceParameters, CancellationToken ct);
    }
}
