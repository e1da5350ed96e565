/*
 * Address of a subscription endpoint and its reference parameters, which the event service passes
 * with every pull and synchronization call; the parameter list may be null.
 */
using System;
using System.Collections.Generic;

namespace Telvonex.Onvif.Events
{
    public class EndpointReference
    {
        public EndpointReference(Uri endpointAddress, IReadOnlyList<EndpointReferenceParameter> referenceParameters)
        {
            EndpointAddress = endpointAddress;
            ReferenceParameters = referenceParameters;
        }

        public Uri EndpointAddress { get; }
        public IReadOnlyList<EndpointReferenceParameter> ReferenceParameters { get; }
    }
}
