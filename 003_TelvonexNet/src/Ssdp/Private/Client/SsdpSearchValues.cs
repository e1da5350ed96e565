/*
 * Supplies fixed search timings: 150 ms between active search packets and a 20-second maximum wait
 * for responses.
 */
using System;

namespace Telvonex.Net.Ssdp.Private.Client
{
    class SsdpSearchValues : ISsdpSearchValues
    {
        public TimeSpan GetDefaultDelayBetweenSearchPackets()
        {
            return TimeSpan.FromMilliseconds(150);
        }

        public TimeSpan GetMaxDefaultSearchWaitTime()
        {
            return TimeSpan.FromSeconds(20);
        }
    }
}
