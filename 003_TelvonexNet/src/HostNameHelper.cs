/*
 * Checks that a string is a host name or IPv4 address, with an optional port after one colon when
 * the caller allows it. For example, "example.com:8080" passes only with isAllowingPort set,
 * "host:" fails the port check, and null or empty input fails at once.
 */
using System;

namespace Telvonex.Net
{
    public static class HostNameHelper
    {
        public static bool IsValidHostName(string hostName, bool isAllowingPort)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                return false;
            }

            // An IPv6 literal contains several colons, so it splits into more than two parts and
            // is rejected.
            var hostNameArray = hostName.Split(':');
            if (hostNameArray.Length > 2)
            {
                return false;
            }

            if (!isAllowingPort && hostNameArray.Length > 1)
            {
                return false;
            }

            if (!ValidateAddress(hostNameArray[0]))
            {
                return false;
            }

            if (hostNameArray.Length == 2 && !ValidatePort(hostNameArray[1]))
            {
                return false;
            }
            return true;
        }

        private static bool ValidateAddress(string address)
        {
            UriHostNameType hostNameType = Uri.CheckHostName(address);

            // Uri.CheckHostName gives Unknown for strings that are not host names and Basic for
            // other non-standard ones. Only Dns, IPv4 and IPv6 results go on to the length check.
            if (hostNameType == UriHostNameType.Unknown || hostNameType == UriHostNameType.Basic)
            {
                return false;
            }

            return address.Length <= 255;
        }

        private static bool ValidatePort(string port)
        {
            int result;
            bool isInt = int.TryParse(port, out result);
            if (!isInt)
            {
                return false;
            }

            // Both bounds are inclusive, so "0" and "65535" pass and "65536" fails.
            return result >= 0 && result <= 65535;
        }
    }
}
