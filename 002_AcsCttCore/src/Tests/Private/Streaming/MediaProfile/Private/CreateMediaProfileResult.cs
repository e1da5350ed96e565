/*
 * Pairs a created media profile with an optional exception; both are set only by the constructor,
 * and the exception defaults to null when omitted.
 */
using System;
using Telvonex.Onvif;
using Telvonex.Onvif.Media;

namespace AcsCtt.Core.Tests.Private.Streaming.MediaProfile.Private
{
    public class CreateMediaProfileResult
    {
        public CreateMediaProfileResult(MediaProfileInfo mediaProfileInfo, Exception exception = null)
        {
            MediaProfileInfo = mediaProfileInfo;
            Exception = exception;
        }

        public MediaProfileInfo MediaProfileInfo { get; private set; }

        public Exception Exception { get; private set; }
    }
}
