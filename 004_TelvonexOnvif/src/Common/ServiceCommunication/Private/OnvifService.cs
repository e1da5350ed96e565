/*
 * Runs a call on a WCF client channel of type T against an ONVIF endpoint and turns transport and
 * SOAP failures into the program's own exceptions. Each CallAsync starts Call on a long-running
 * task. Call reads the endpoint's security mode from the shared cache, builds a binding, address
 * and channel for that mode, runs the caller's function and closes the channel. On an
 * authorization fault under HTTP digest, it stores UserNameToken for that host and port and calls
 * again. Under UserNameToken, any other fault with a subcode removes the cache entry, so the next
 * call starts again from the cache's default. Cancelling the token aborts the open channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Onvif.Common.ServiceCommunication.Public;
using Telvonex.Onvif.Events;
using Microsoft.ServiceModel.Samples.CustomToken;

namespace Telvonex.Onvif.Common.ServiceCommunication.Private
{
    internal class OnvifService<T> : IOnvifService<T>
    {
        /// <summary>
        /// Shared per host and port across calls. Call reads it first, and the fault handling
        /// writes or removes entries, so the outcome of one call decides the mode of later calls to
        /// the same device.
        /// </summary>
        private readonly ISecurityModeCacheService securityModeCacheService;
        /// <summary>
        /// Turns the body of an HTTP 400 reply into a SoapFault; only GetSoapFault uses it.
        /// </summary>
        private readonly IOnvifXmlErrorParser onvifXmlErrorParser;

        public OnvifService(ISecurityModeCacheService securityModeCacheService, IOnvifXmlErrorParser onvifXmlErrorParser)
        {
            this.securityModeCacheService = securityModeCacheService;
            this.onvifXmlErrorParser = onvifXmlErrorParser;
        }

        public Task<TResult> CallAsync<TResult>(Func<T, TResult> function, Uri url, NetworkCredential credentials, CancellationToken ct)
        {
            // Call blocks on the WCF channel, so it runs on its own long-running task; passing the
            // token to StartNew also keeps the task from starting if the token is already
            // cancelled.
            var task = Task.Factory.StartNew(() => Call(function, url, credentials, null, ct), ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return TaskEx2.WithCancellation(task, ct);
        }

        public Task CallAsync(Action<T> action, Uri url, NetworkCredential credentials, CancellationToken ct)
        {
            // The action is wrapped as a function returning null so that both overloads share the
            // one Call path and its fault handling.
            var task = Task.Factory.StartNew(() => Call(i =>
            {
                action(i);
                return null as object;
            }, url, credentials, null, ct), ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return TaskEx2.WithCancellation(task, ct);
        }

        /// <summary>
        /// Same as the first overload, plus reference parameters that GetEndpointAddress adds to
        /// the address as headers.
        /// </summary>
        public Task<TResult> CallAsync<TResult>(Func<T, TResult> function, Uri url, NetworkCredential credentials, IReadOnlyList<EndpointReferenceParameter> referenceParameters, CancellationToken ct)
        {
            var task = Task.Factory.StartNew(() => Call(function, url, credentials, referenceParameters, ct), ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return TaskEx2.WithCancellation(task, ct);
        }

        public Task CallAsync(Action<T> action, Uri url, NetworkCredential credentials, IReadOnlyList<EndpointReferenceParameter> referenceParameters, CancellationToken ct)
        {
            var task = Task.Factory.StartNew(() => Call(i =>
            {
                action(i);
                return null as object;
            }, url, credentials, referenceParameters, ct), ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return TaskEx2.WithCancellation(task, ct);
        }

        /// <summary>
        /// Runs the function on a fresh channel and maps each kind of failure to an exception. The
        /// catch order matters: FaultException and CommunicationObjectAbortedException both derive
        /// from CommunicationException, and would otherwise land in the broader handler.
        /// </summary>
        private TResult Call<TResult>(Func<T, TResult> function, Uri url, NetworkCredential credentials, IReadOnlyList<EndpointReferenceParameter> referenceParameters, CancellationToken ct)
        {
            // A host and port with no entry get the cache default, HTTP digest, and are stored
            // with it.
            var securityMode = securityModeCacheService.Get(url);

            try
            {
                DisableExpect100Continue(url);

                using (var channelFactory = CreateChannelFactory(url, credentials, referenceParameters, securityMode))
                {
                    var service = CreateChannel(securityMode, credentials, channelFactory);
                    // Cancelling the token aborts the channel, so a blocked function throws
                    // CommunicationObjectAbortedException and the first catch turns it into an
                    // OperationCanceledException. Disposing the registration keeps a later
                    // cancellation from invoking the callback.
                    using (ct.Register(() => AbortChannel(service)))
                    {
                        return HandleClientCall(function, service);
                    }
                }
            }
            catch (CommunicationObjectAbortedException e)
            {
                Log.Debug($"Call to {url} failed: {e.Message}");
                // Throws OperationCanceledException when the abort came from the token; otherwise
                // control leaves the catch and reaches the default return at the end.
                ct.ThrowIfCancellationRequested();
            }
            catch (FaultException faultException)
            {
                Log.Debug($"Call to {url} failed: {faultException.Message}");
                ct.ThrowIfCancellationRequested();

                // Code or SubCode may be null; without a subcode, no retry or cache change happens
                // and the fault becomes an OnvifResponseException.
                var faultSubCode = faultException.Code?.SubCode;
                if (faultSubCode != null)
                {
                    var subCodeValue = faultSubCode.Name;

                    if (HasNotAuthorizedFault(subCodeValue))
                    {
                        // Example: a device rejects digest with a NotAuthorized subcode. The cache
                        // is set to UserNameToken and the call is made again, and there the same
                        // fault throws UnauthorizedException instead of retrying.
                        if (securityMode == OnvifSecurityMode.HttpDigest)
                        {
                            return CallWithUserNameToken(function, url, credentials, referenceParameters, ct);
                        }
                        throw new UnauthorizedException(faultException, "The client is unauthorized to access {0}", url);
                    }

                    // Reached only for non-authorization subcodes, so in UserNameToken mode any
                    // such fault drops the cache entry and the next call starts again with digest.
                    RemoveFromSecurityModeCacheIfInvalid(subCodeValue, securityMode, url);
                }

                throw new OnvifResponseException(faultException, faultException.Code, faultException.Reason.ToString(), "");
            }
            catch (CommunicationException e)
            {
                // EndpointNotFoundException derives from CommunicationException; it becomes a
                // ConnectionException before any reply body is read.
                var endpointNotFoundException = e as EndpointNotFoundException;
                if (endpointNotFoundException != null)
                {
                    throw new ConnectionException(e, "Endpoint is not found on {0}", url);
                }

                // Only an HTTP 400 reply wrapped in a WebException yields a parsed fault; anything
                // else gives null, which skips the retry and cache steps.
                var soapFault = GetSoapFault(e);

                if (soapFault?.SubCode != null)
                {
                    var subCodeName = soapFault.SubCode.Name;

                    // The same digest-to-user-name-token fallback as on the FaultException path,
                    // for faults that arrive as an HTTP 400 body; here it runs before the
                    // cancellation check.
                    if (ShouldTryUserNameToken(subCodeName, securityMode))
                    {
                        return CallWithUserNameToken(function, url, credentials, referenceParameters, ct);
                    }

                    RemoveFromSecurityModeCacheIfInvalid(subCodeName, securityMode, url);
                }

                Log.Debug($"Call to {url} failed: {e.Message}");
                ct.ThrowIfCancellationRequested();

                // Status 401 becomes UnauthorizedException, and 400 with a parsed fault is mapped
                // by its subcode. Everything else becomes ConnectionException, including 500, for
                // which GetSoapFault parsed nothing.
                throw CreateOnvifException(soapFault, e, url);
            }
            catch (TimeoutException e)
            {
                Log.Debug($"Call to {url} failed: {e.Message}");
                ct.ThrowIfCancellationRequested();
                throw new ConnectionException(e, "Timeout when trying to connect to {0}", url);
            }
            // Reached only after a CommunicationObjectAbortedException when the token was not
            // cancelled.
            return default(TResult);
        }

        private void RemoveFromSecurityModeCacheIfInvalid(string faultSubCode, OnvifSecurityMode securityMode, Uri url)
        {
            if (ShouldRemoveDeviceFromCache(faultSubCode, securityMode))
            {
                securityModeCacheService.Remove(url);
            }
        }

        /// <summary>
        /// Credentials go onto the factory before CreateChannel opens it, since factory settings
        /// apply only up to that point.
        /// </summary>
        private static T CreateChannel(OnvifSecurityMode securityMode, NetworkCredential credentials, ChannelFactory<T> channelFactory)
        {
            ConfigureEndpointCredentials(securityMode, credentials, channelFactory);

            return channelFactory.CreateChannel();
        }

        /// <summary>
        /// Channels from ChannelFactory&lt;T&gt;.CreateChannel implement IClientChannel, which is
        /// what makes this cast hold.
        /// </summary>
        private static void AbortChannel(T service)
        {
            ((IClientChannel)service).Abort();
        }

        /// <summary>
        /// Call disposes the factory after each use, so every call builds a new binding, address
        /// and factory.
        /// </summary>
        private static ChannelFactory<T> CreateChannelFactory(Uri url, NetworkCredential credentials, IEnumerable<EndpointReferenceParameter> referenceParameters, OnvifSecurityMode securityMode)
        {
            var binding = CreateTransportBinding(credentials, securityMode);
            var endpointAddress = GetEndpointAddress(url, referenceParameters);
            var channelFactory = new ChannelFactory<T>(binding, endpointAddress);
            // Mono's channel leaves the reference parameters out of the message; this adds them.
            channelFactory.Endpoint.Behaviors.Add(new AddressHeadersBehavior(referenceParameters));
            return channelFactory;
        }

        /// <summary>
        /// True only in UserNameToken mode for a subcode outside the four authorization names;
        /// digest entries are never removed here.
        /// </summary>
        private static bool ShouldRemoveDeviceFromCache(string subCodeValue, OnvifSecurityMode securityMode)
        {
            return securityMode == OnvifSecurityMode.UserNameToken && !HasNotAuthorizedFault(subCodeValue);
        }

        /// <summary>
        /// Storing UserNameToken first is what makes the recursive Call build the user-name-token
        /// binding and credentials, since Call takes its mode from the cache.
        /// </summary>
        private TResult CallWithUserNameToken<TResult>(Func<T, TResult> function, Uri url, NetworkCredential credentials, IReadOnlyList<EndpointReferenceParameter> referenceParameters, CancellationToken ct)
        {
            Log.Debug("Failed to connect with HTTP digest. Using user name token for {0}", url);
            securityModeCacheService.AddOrUpdate(url, OnvifSecurityMode.UserNameToken);

            return Call(function, url, credentials, referenceParameters, ct);
        }

        private static bool ShouldTryUserNameToken(string subCodeValue, OnvifSecurityMode securityMode)
        {
            return HasNotAuthorizedFault(subCodeValue) && securityMode == OnvifSecurityMode.HttpDigest;
        }

        /// <summary>
        /// Runs the caller's function and then closes the channel, keeping the result even when the
        /// close fails.
        /// </summary>
        private static TResult HandleClientCall<TResult>(Func<T, TResult> function, T service)
        {
            TResult result;
            try
            {
                result = function(service);
            }
            catch (WebException e)
            {
                // Mono lets an HTTP error reply out as a bare WebException; it is wrapped as WCF
                // on Windows wraps it, so both take the same path.
                throw new CommunicationException(e.Message, e);
            }

            var channel = (IClientChannel)service;
            try
            {
                // Close on a faulted channel throws, so a faulted channel is left as it is.
                if (channel.State != CommunicationState.Faulted)
                {
                    channel.Close();
                }
            }
            catch (CommunicationObjectFaultedException e)
            {
                // A close that faults or times out is abandoned with Abort and the result is still
                // returned; other exceptions from Close reach Call's handlers.
                Log.Warn(e.Message);
                channel.Abort();
            }
            catch (TimeoutException e)
            {
                Log.Warn(e.Message);
                channel.Abort();
            }
            return result;
        }

        /// <summary>
        /// Null parameters give a plain address. Otherwise each parameter becomes an address header
        /// with its name, namespace and value; an empty list gives an address with no headers.
        /// </summary>
        private static EndpointAddress GetEndpointAddress(Uri url, IEnumerable<EndpointReferenceParameter> referenceParameters)
        {
            if (referenceParameters == null)
            {
                return new EndpointAddress(url);
            }

            var builder = new EndpointAddressBuilder(new EndpointAddress(url));
            foreach (var parameter in referenceParameters)
            {
                builder.Headers.Add(AddressHeader.CreateAddressHeader(parameter.Name, parameter.ParameterNamespace, parameter.Value));
            }

            return builder.ToEndpointAddress();
        }

        private static void ConfigureEndpointCredentials(OnvifSecurityMode onvifSecurityMode, NetworkCredential credentials, ChannelFactory<T> channelFactory)
        {
            // With no credentials, the factory keeps its defaults and the call goes out without
            // authentication in either mode.
            if (credentials == null)
            {
                return;
            }

            switch (onvifSecurityMode)
            {
                case OnvifSecurityMode.HttpDigest:
                    ConfigureEndpointDigestCredentials(credentials, channelFactory);
                    break;
                case OnvifSecurityMode.UserNameToken:
                    ConfigureEndpointUserNameTokenCredentials(credentials, channelFactory);
                    break;
                default:
                    Asserter.Fail("Invalid security mode: {0}", onvifSecurityMode);
                    break;
            }
        }

        private static void ConfigureEndpointUserNameTokenCredentials(NetworkCredential credentials, ChannelFactory<T> channelFactory)
        {
            Parameter.RequiresNotNull(credentials);

            // The factory carries a ClientCredentials behavior by default; removing it leaves the
            // user name behavior as the one that supplies the token.
            var credentialsBehavior = new UsernameClientCredentials(new UsernameInfo(credentials.UserName, credentials.Password));
            channelFactory.Endpoint.Behaviors.Remove(typeof(ClientCredentials));
            channelFactory.Endpoint.Behaviors.Add(credentialsBehavior);
        }

        private static void ConfigureEndpointDigestCredentials(NetworkCredential credentials, ChannelFactory<T> channelFactory)
        {
            Parameter.RequiresNotNull(credentials);
            Parameter.RequiresNotNull(channelFactory.Credentials);

            // Keeps WCF from prompting the user for credentials.
            channelFactory.Credentials.SupportInteractive = false;
            channelFactory.Credentials.HttpDigest.ClientCredential = credentials;
            // Mono's HTTP channel ignores the digest credential and takes the login from UserName.
            channelFactory.Credentials.UserName.UserName = credentials.UserName;
            channelFactory.Credentials.UserName.Password = credentials.Password;
            channelFactory.Credentials.HttpDigest.AllowedImpersonationLevel = TokenImpersonationLevel.Impersonation;
        }

        /// <summary>
        /// ServicePoint settings are process-wide per scheme, host and port. This turns off the
        /// Expect: 100-continue handshake for every HTTP request to that device, not just this
        /// call, so request bodies go out without first waiting for a 100 reply.
        /// </summary>
        private static void DisableExpect100Continue(Uri url)
        {
            var uri = new UriBuilder(url.Scheme, url.Host, url.Port);
            ServicePointManager.FindServicePoint(uri.Uri).Expect100Continue = false;
        }

        private static Binding CreateTransportBinding(NetworkCredential credentials, OnvifSecurityMode onvifSecurityMode)
        {
            var httpTransport = new HttpTransportBindingElement();
            // Both modes use SOAP 1.2 with WS-Addressing 1.0, as UTF-8 text.
            var messageEncoding = new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8);
            switch (onvifSecurityMode)
            {
                case OnvifSecurityMode.HttpDigest:
                    // Without a user name the call goes out anonymously; Mono refuses a digest
                    // binding without one before sending.
                    return string.IsNullOrEmpty(credentials?.UserName) ? new CustomBinding(messageEncoding, httpTransport) : CreateDigestBinding(httpTransport, messageEncoding);
                case OnvifSecurityMode.UserNameToken:
                    return CreateUserNameTokenBinding(credentials, messageEncoding, httpTransport);
                default:
                    throw Asserter.FailException("Invalid security mode: ", onvifSecurityMode);
            }
        }

        /// <summary>
        /// Changes the transport element passed in so it requires digest, then pairs it with the
        /// encoding.
        /// </summary>
        private static Binding CreateDigestBinding(HttpTransportBindingElement httpTransport, TextMessageEncodingBindingElement messageEncoding)
        {
            httpTransport.AuthenticationScheme = AuthenticationSchemes.Digest;
            return new CustomBinding(messageEncoding, httpTransport);
        }

        private static Binding CreateUserNameTokenBinding(NetworkCredential credentials, TextMessageEncodingBindingElement messageEncoding, HttpTransportBindingElement httpTransport)
        {
            // Here the user name token travels in a WS-Security header of the message rather than
            // in HTTP authentication.
            var securityBinding = new TransportSecurityBindingElement();

            if (credentials != null)
            {
                // Without credentials, no token is required and no user name header is sent.
                securityBinding.EndpointSupportingTokenParameters.SignedEncrypted.Add(new UsernameTokenParameters());
            }

            // The security element refuses plain HTTP by default, so this lets it run without TLS;
            // IncludeTimestamp false leaves the timestamp out of the security header.
            securityBinding.AllowInsecureTransport = true;
            securityBinding.IncludeTimestamp = false;
            // The order is fixed: security, then encoding, then transport last, as a custom
            // binding requires.
            return new CustomBinding(securityBinding, messageEncoding, httpTransport);
        }

        private static Exception CreateOnvifException(SoapFault soapFault, CommunicationException e, Uri url)
        {
            // Only an HTTP protocol error carries a status code; connection-level failures fall
            // through to ConnectionException.
            var innerException = e.InnerException as WebException;
            if (innerException != null && innerException.Status == WebExceptionStatus.ProtocolError)
            {
                // The response is disposed here, after its status code has been read.
                using (var response = (HttpWebResponse)innerException.Response)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            return new UnauthorizedException(e, "The client is unauthorized to access {0}", url);
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.InternalServerError:
                            if (soapFault == null)
                            {
                                return new ConnectionException(e, "Could not connect to {0}", url);
                            }
                            return GetTransformedOnvifException(soapFault, url);
                    }
                }
            }

            return new ConnectionException(e, "Could not connect to {0}", url);
        }

        /// <summary>
        /// Rebuilds a FaultException from the parsed body, so callers get the same exception types
        /// as on the FaultException path.
        /// </summary>
        private static Exception GetTransformedOnvifException(SoapFault soapFault, Uri url)
        {
            var reason = soapFault.Reason ?? string.Empty;
            var faultCode = Converter.ConvertToFaultCode(soapFault);

            var faultException = new FaultException(reason, faultCode);
            var faultSubCode = soapFault.SubCode;
            var hasNotAuthorizedFault = faultSubCode != null && HasNotAuthorizedFault(faultSubCode.Name);
            // On this path it is reached only in UserNameToken mode, because in digest mode an
            // authorization subcode triggers the retry before CreateOnvifException runs.
            if (hasNotAuthorizedFault)
            {
                return new UnauthorizedException(faultException, "The client is unauthorized to access {0}", url);
            }

            return new OnvifResponseException(faultException, faultCode, reason, soapFault.Detail);
        }

        /// <summary>
        /// An exact, case-sensitive comparison of the subcode's local name against four names; null
        /// and any other text give false.
        /// </summary>
        private static bool HasNotAuthorizedFault(string subCodeValue)
        {
            return subCodeValue == "NotAuthorized"
                || subCodeValue == "FailedAuthentication"
                || subCodeValue == "UserNotAuthorized"
                || subCodeValue == "OperationProhibited";
        }

        /// <summary>
        /// Reads the body only for status 400, as UTF-8; a missing response or any other status is
        /// logged and gives null.
        /// </summary>
        private SoapFault GetSoapFault(CommunicationException communicationException)
        {
            var innerException = communicationException.InnerException as WebException;
            if (innerException == null)
            {
                return null;
            }

            var response = (HttpWebResponse) innerException.Response;
            if (response == null)
            {
                Log.Debug("HTTP response is null");
                return null;
            }
            if (response.StatusCode != HttpStatusCode.BadRequest)
            {
                Log.Debug("HTTP response status code: {0}", response.StatusCode);
                return null;
            }

            using (var responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                var xml = reader.ReadToEnd();
                return onvifXmlErrorParser.Parse(xml);
            }
        }
    }
}
