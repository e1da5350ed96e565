/*
 * Supplies the default SSDP timings: the spacing between search packets and the maximum wait.
 */
using System;

namespace Telvonex.Net.Ssdp.Private.Client
{
    internal interface ISsdpSearchValues
    {
        TimeSpan GetDefaultDelayBetweenSearchPackets();

        TimeSpan GetMaxDefaultSearchWaitTime();
    }
}
