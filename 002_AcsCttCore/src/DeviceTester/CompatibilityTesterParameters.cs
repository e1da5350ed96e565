/*
 * Holds the device to test, its path parameters, a streaming time limit and a restrictive-mode
 * flag as read-only values. The constructor sets each one once and checks none of them.
 */
using System;
using AcsCtt.Core.Location;
using Telvonex.Onvif;

namespace AcsCtt.Core.DeviceTester
{
    public class CompatibilityTesterParameters
    {
        public CompatibilityTesterParameters(OnvifDevice device, PathParameters pathParameters, TimeSpan maxTimeToStream, bool restrictiveMode)
        {
            Device = device;
            PathParameters = pathParameters;
            MaxTimeToStream = maxTimeToStream;
            RestrictiveMode = restrictiveMode;
        }

        public OnvifDevice Device { get; }
        public PathParameters PathParameters { get; }
        public TimeSpan MaxTimeToStream { get; }
        public bool RestrictiveMode { get; }
    }
}
