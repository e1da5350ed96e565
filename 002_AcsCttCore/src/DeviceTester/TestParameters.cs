/*
 * Carries the device, its locations, a streaming time limit and a restrictive-mode flag as
 * read-only values set once by the constructor. It also exposes a user agent name that is a
 * constant and ignores the constructor arguments.
 */
using System;
using AcsCtt.Core.Location;
using Telvonex.Onvif;

namespace AcsCtt.Core.DeviceTester
{
    internal class TestParameters
    {
        public TestParameters(OnvifDevice device, Locations locations, TimeSpan maxTimeToStream, bool restrictiveMode)
        {
            Device = device;
            Locations = locations;
            MaxTimeToStream = maxTimeToStream;
            RestrictiveMode = restrictiveMode;
        }

        public OnvifDevice Device { get; }
        public Locations Locations { get; }
        public string UserAgentName => "Example Video Compatibility Test Tool";
        public TimeSpan MaxTimeToStream { get; }
        public bool RestrictiveMode { get; }
    }
}
