using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Telvonex.Net
{
    /// <summary>
    /// Class for verifying IP addresses and IP ranges.
    /// </summary>
    public static class IPAddressValidator
    {
        /// <summary>
        /// Four dotted decimal octets with no leading zeros; the first octet must be 1-255, so
        /// "0.x.x.x" fails even though IPAddress.TryParse would accept it.
        /// </summary>
        const string RegexPattern = @"^" +
                    // 1-9, 10-99, 100-199, 200-249, 250-255
                    @"([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])" +
                    @"(" + // start trip
                    @"\." +
                    @"([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])" +
                    @")" + // end trip
                    @"{3}$";

        /// <summary>
        /// Removes all members that are IPv6 from the given collection.
        /// </summary>
        /// <param name="addresses">Collection to filter.</param>
        /// <returns>An IEnumerable of IPv4 addresses.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Pv", Justification = "IPv6 is the correct casing FxCop wants to use Pv also.")]
        public static IEnumerable<IPAddress> FilterOutIPv6(IEnumerable<IPAddress> addresses)
        {
            // Validated eagerly because Where is deferred and would otherwise fail only when the
            // result is enumerated.
            if (addresses == null)
            {
                throw new ArgumentNullException("addresses");
            }

            return addresses.Where(address => address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6);
        }

        /// <summary>
        /// Used to determine whether an IP address is valid.
        /// </summary>
        /// <param name="ipAddress">The IP address</param>
        /// <returns>True if the given IP address is valid, False if not</returns>
        /// <remarks>
        /// Returns true if the given address is:
        /// * A valid IP address on the form "xxx.xxx.xxx.xxx" where each "xxx" is 
        ///   between 1 and 255. E.g. not empty, not 0-originated, not 255 broadcast.
        /// </remarks>
        public static bool IsValidIPAddress(string ipAddress)
        {
            return IsValidIPAddress(ipAddress, null);
        }

        /// <summary>
        /// Performs the same checks as the string overload, but instead of String
        /// takes IPAddress as input.
        /// </summary>
        /// <param name="ipAddress">The IP address to validate.</param>
        /// <returns>true if validates as valid IP and is unicast; otherwise false</returns>
        public static bool IsValidIPAddress(IPAddress ipAddress)
        {
            return IsValidIPAddress(ipAddress, null);
        }

        /// <summary>
        /// Used to determine whether an IP address is valid, in the sense that it's not 0.0.0.0, 255.255.255.255, or similar. If subnet mask is supplied, the IP address is checked against that subnet as well.
        /// </summary>
        /// <param name="ipAddress">The IP address to validate.</param>
        /// <param name="subnetMask">The subnet mask of the network. Used to compare whether IP address is within subnet. Optional.</param>
        /// <returns>True if the given IP address is valid. False if not.</returns>
        /// <remarks>
        /// Returns true if the given address is:
        /// * A valid IP address on the form "xxx.xxx.xxx.xxx" where each "xxx" is 
        ///   between 1 and 255. E.g. not empty, not 0-originated, not 255 broadcast.
        /// * Has the same subnet as the subnetMask (if supplied).
        /// * Is not 0.0.0.0 nor 255.255.255.255 or "broadcast" IP
        /// </remarks>
        public static bool IsValidIPAddress(string ipAddress, string subnetMask)
        {
            IPAddress ipAdr;
            if (!TryParseIPString(ipAddress, out ipAdr))
            {
                return false;
            }

            // A mask that is given but cannot be parsed fails the whole check; it is not treated
            // as absent.
            if (subnetMask != null)
            {
                IPAddress subnetAdr;
                if (IPAddress.TryParse(subnetMask, out subnetAdr))
                {
                    return (IsValidIPAddress(ipAdr, subnetAdr));
                }

                return false;
            }

            return IsValidIPAddress(ipAdr, null);
        }

        /// <summary>
        /// Performs the same checks as the string overload, but instead of String
        /// takes IPAddress as input.
        /// </summary>
        /// <param name="ipAddress">The IP address to validate.</param>
        /// <param name="subnetMask">The subnet mask of the network. Used to compare whether IP address is with subnet. Optional.</param>
        /// <returns>true if validates as valid IP and is unicast; otherwise false</returns>
        public static bool IsValidIPAddress(IPAddress ipAddress, IPAddress subnetMask)
        {
            // All bit 0 address forms as per RFC 1700
            if (ipAddress.Equals(IPAddress.Any))
            {
                return false;
            }

            // All bit 1 address forms
            if (ipAddress.Equals(IPAddress.Broadcast))
            {
                return false;
            }

            if (subnetMask != null)
            {
                // Both sides are read in the same byte order, so the bitwise AND and OR still line
                // up octet by octet whatever the platform order is.
                uint ma = BitConverter.ToUInt32(subnetMask.GetAddressBytes(),0);     // 32 bit subnet mask
                uint ia = BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);     // 32 bit ip
                if (ia != (ia & ma) && ia != (ia | ~ma))                      // logical bitwise AND / logical bitwise OR
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used to determine whether a subnet mask is valid.
        /// </summary>
        /// <param name="subnetMask">The subnet mask</param>
        /// <returns>True if the given subnetmask is valid, False if not</returns>
        public static bool IsValidSubnetMask(string subnetMask)
        {
            IPAddress subnetAdr;
            if (!(IPAddress.TryParse(subnetMask, out subnetAdr)))
            {
                return false;
            }

            return IsValidSubnetMask(subnetAdr);
        }

        /// <summary>
        /// Used to determine whether a subnet mask is valid, in the sense that is;
        /// * '1' numbers followed by '0' numbers
        /// * the first bit is 1
        /// * mask must be either 0, 128, 192, 224, 240, 248, 252, 254 or 255 for each octed
        /// * is Valid IP
        /// Attention: doesn't allow a subnet mask of all zeros (0.0.0.0)
        /// </summary>
        /// <param name="subnetMask">The IP address to validate</param>
        /// <returns>True if the given IP address is valid, False if not</returns>
        public static bool IsValidSubnetMask(IPAddress subnetMask)
        {
            if (!IsValidIPAddress(subnetMask))
            {
                return false;
            }

            byte[] subnetAdrBytes = subnetMask.GetAddressBytes();
            // BitArray indexes bits from least significant upward, so index 7 is the top bit of
            // the octet.
            BitArray byteBits = new BitArray(new[] { subnetAdrBytes[0] }); // use only the first byte

            // A 16-byte IPv6 value fails the 32-bit length check.
            if (subnetAdrBytes.Length * 8 != 32 || // check if total subnet mask has 32 bits
                byteBits[7] == false)              // check if first bit is 1
            {
                return false;
            }

            // Starts true, as no 0 bit has been seen yet; it flips to false at the first 0 bit, and
            // any 1 bit after that makes the mask invalid.
            bool noZeroSeen = true;
            for (int i = 0; i < subnetAdrBytes.Length; i++)
            {
                byteBits = new BitArray(new[] { subnetAdrBytes[i] }); // use only one byte at a time
                
                // check if zero precedes '1 after 0' and that mask is either 0, 128, 192, 224, 240, 248, 252, 254 or 255 for each byte
                for (int j = 7; j >= 0; j--)
                {
                    if ((byteBits[j] && !noZeroSeen))
                    {
                        return false;
                    }
                    
                    if (byteBits[j] == false)
                    {
                        noZeroSeen = false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Used to determine whether or not two IP addresses exist within the
        /// same subnet. If an incorrect subnet mask or IP address string is given
        /// this method will fail with a return of false.
        /// </summary>
        /// <param name="address1">The first of two IP addresses to compare.</param>
        /// <param name="address2">The second of two IP addresses to compare.</param>
        /// <param name="subnetMask">The subnet mask to compare with.</param>
        /// <returns>True if the given IP addresses exist within the same subnet. False if
        /// not or if an error occured in the computation.</returns>
        public static bool IsInSameSubnet(string address1, string address2, string subnetMask)
        {
            IPAddress p1, p2, sm;
            if (!IPAddress.TryParse(address1, out p1) ||
                !IPAddress.TryParse(address2, out p2) ||
                !IPAddress.TryParse(subnetMask, out sm))
            {
                return false;
            }

            // Null or empty strings simply fail TryParse, so they return false rather than
            // throwing.
            return IsInSameSubnet(p1, p2, sm);
        }

        /// <summary>
        /// Used to determine whether or not two IP addresses exist within the
        /// same subnet.
        /// </summary>
        /// <param name="address1">The first IP address.</param>
        /// <param name="address2">The second IP address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <returns>True if the given IP addresses exist within the same subnet. False if
        /// not or if an error occured in the computation.</returns>
        public static bool IsInSameSubnet(IPAddress address1, IPAddress address2, IPAddress subnetMask)
        {
            // An address of another family than the mask (IPv6 against an IPv4 mask) is not in
            // its subnet; GetNetwork would throw for it.
            if (address1.AddressFamily != subnetMask.AddressFamily || address2.AddressFamily != subnetMask.AddressFamily)
            {
                return false;
            }

            IPAddress network1 = GetNetwork(address1, subnetMask);
            IPAddress network2 = GetNetwork(address2, subnetMask);

            return network1.Equals(network2);
        }

        /// <summary>
        /// Used to determine whether or not ranges of IP addresses exist within
        /// the same subnet. If an incorrect subnet mask or IP address string
        /// input is given this method will fail with a return of false.
        /// </summary>
        /// <param name="ipRanges">The ranges of IP address to compare to subnetmask and reference address.</param>
        /// <param name="referenceAddress">The reference address.</param>
        /// <param name="subnetMask">The subnet mask to compare with.</param>
        /// <returns>True if the given IP addresses exist within the same subnet any of
        /// the supplied reference or referenceEnd addresses. False if
        /// not or if an error occured in the computation.</returns>
        public static bool IsIPRangesInSameSubnet(string ipRanges, string referenceAddress, string subnetMask)
        {
            IPAddress addr, mask;
            if (!IPAddress.TryParse(referenceAddress, out addr) ||
                !IPAddress.TryParse(subnetMask, out mask))
            {
                return false;
            }

            try
            {
                // A FormatException from the ranges, or an ArgumentException from mismatched address
                // families, means incorrect input and so false.
                IPRange[] ranges = IPRange.ParseMultiple(ipRanges);
                return IsIPRangesInSameSubnet(ranges, addr, mask);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether ip-ranges are in same subnet.
        /// </summary>
        /// <param name="ipRanges">The IP ranges.</param>
        /// <param name="referenceAddress">The reference address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        public static bool IsIPRangesInSameSubnet(IPRange[] ipRanges, IPAddress referenceAddress, IPAddress subnetMask)
        {
            foreach (IPRange ipRange in ipRanges)
            {
                // Each range must lie entirely inside one network (first and last masked to the
                // same value), and that network must be the reference address's network.
                IPAddress first = GetNetwork(ipRange.First, subnetMask);
                IPAddress last = GetNetwork(ipRange.Last, subnetMask);
                // Computed on every pass even though it does not depend on the range; an empty
                // array returns true.
                IPAddress reference = GetNetwork(referenceAddress, subnetMask);

                if (!first.Equals(last) || !last.Equals(reference))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool TryParseIPString(string ipString, out IPAddress address)
        {
            address = null;
            if (String.IsNullOrEmpty(ipString))
                return false;

            // first may not be 0
            var regex = new Regex(RegexPattern);
            // The pattern runs first because TryParse also accepts short forms such as "1" and
            // IPv6 text.
            return (regex.IsMatch(ipString) && IPAddress.TryParse(ipString, out address));
        }

        private static IPAddress GetNetwork(IPAddress address, IPAddress subnetMask)
        {
            byte[] addressBytes = address.GetAddressBytes();
            byte[] subnetBytes = subnetMask.GetAddressBytes();
            if (addressBytes.Length != subnetBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            var resultBytes = new byte[addressBytes.Length];

            for (int i = 0; i < resultBytes.Length; i++)
            {
                resultBytes[i] = (byte)(addressBytes[i] & subnetBytes[i]);

            }

            return new IPAddress(resultBytes);
        }
    }
}
