using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using Telvonex.Core.Contracts;

namespace Telvonex.Net
{
    /// <summary>
    /// This class represents a range of IP addresses. It is responsible for
    /// parsing the string and allowing enumeration over the IP addresses 
    /// within that range.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Naming it IPRangeCollection or similar does not add any value.")]
    public class IPRange : IEnumerable<IPAddress>
    {
        private readonly long length;

        /// <summary>
        /// First address read as a big-endian number, so adding an index steps through addresses in
        /// numeric order, including carries into higher octets.
        /// </summary>
        private readonly uint firstReversedUInt;

        /// <summary>
        /// Creates an instance from 2 IP Addresses, the first and last (inclusive) in the IP Range.
        /// </summary>
        /// <param name="first"> The first IP address in the range.</param>
        /// <param name="last"> The last IP address in the range.</param>
        public IPRange(IPAddress first, IPAddress last)
        {
            Parameter.RequiresNotNull(first);
            Parameter.RequiresNotNull(last);

            First = first;
            Last = last;

            firstReversedUInt = IPToReversedUInt(first);

            // Computed only after First and Last are set, since RangeLength reads them.
            length = RangeLength();
        }

        /// <summary>
        /// Creates an instance based on a string according to the format below.
        /// The IP range can either be of the form:
        ///  * ##.##.##.##-#,
        ///  * ##.##.##.##/# or
        ///  * ##.##.##.##-##.##.##.##
        /// Where # indicates an unsigned byte (0-255) and ## an unsigned integer (0-32)
        /// A string of the form "...-" (no upper bound) is considered valid with default upper bound "255.255.255.255".
        /// </summary>
        /// <param name="ipRange"> The IP range as a string.</param>
        public IPRange(string ipRange)
        {
            // ParseRange must set First before the derived fields are computed from it.
            Parameter.RequiresNotNull(ipRange);
            ParseRange(ipRange);
            firstReversedUInt = IPToReversedUInt(First);
            length = RangeLength();
        }

        /// <summary>
        /// The first IP Address in the range.
        /// </summary>
        public IPAddress First { get; private set; }

        /// <summary>
        /// The last IP Address in the range.
        /// </summary>
        public IPAddress Last { get; private set; }

        /// <summary>
        /// The length, i.e. number of IP Addresses from first to last
        /// (inclusive).
        /// </summary>
        public long Length
        {
            get { return length; }
        }

        /// <summary>
        /// Indexer to get IP address at specified index.
        /// </summary>
        /// <param name="index">The zero-based index to retrieve.</param>
        /// <returns>The IP at the given index.</returns>
        public IPAddress this[long index]
        {
            get
            {
                if (index < 0 || index >= length)
                {
                    throw new ArgumentOutOfRangeException("index", "Index out of range");
                }

                // Index was checked against length, so firstReversedUInt + index stays at or below
                // the last address and does not wrap.
                return ReversedUIntToIP((firstReversedUInt + (uint)index));
            }
        }

        /// <summary>
        /// The IP Range represents the IP Addresses that are in the range,
        /// it is therefor an IEnumerable unit.
        /// </summary>
        /// <param name="ipRange">
        /// An IP Range of the format:
        /// ##.##.##.##-#,
        /// ##.##.##.##/#,
        /// ##.##.##.##-##.##.##.##
        /// Where # are integers 0-255 representing bytes and ## integers 0-32
        /// </param>
        public static IPRange Parse(string ipRange)
        {
            Parameter.RequiresNotNull(ipRange);

            // A comma would mean several ranges, which only ParseMultiple accepts; the constructor
            // itself does not check for it.
            if (-1 != ipRange.IndexOf(','))
            {
                throw new FormatException("Invalid IP range format: " + ipRange);
            }

            return new IPRange(ipRange);
        }

        /// <summary>
        /// Returns an array of IPRanges created from the format described in
        /// the Parse function.
        /// </summary>
        /// <param name="ipRanges">
        /// A comma seperated list of IP ranges of the format:
        /// ##.##.##.##-#(,)....,
        /// ##.##.##.##/#,
        /// ##.##.##.##-##.##.##.##
        /// Where # are integers 0-255 representing bytes and ## integers 0-32
        /// </param>
        public static IPRange[] ParseMultiple(string ipRanges)
        {
            Parameter.RequiresNotNull(ipRanges);

            // Empty entries, for example from a trailing comma, reach the constructor and fail the
            // address parse.
            string[] strRanges = ipRanges.Split(',');

            var res = new IPRange[strRanges.Length];

            for (int i = 0; i < strRanges.Length; i++)
            {
                res[i] = new IPRange(strRanges[i]);
            }

            return res;
        }

        /// <summary>
        /// Calculates the total number of addresses in an ip ranges collection.
        /// </summary>
        /// <param name="ipRanges">The ip ranges.</param>
        public static long GetNumberOfAddresses(IEnumerable<IPRange> ipRanges)
        {
            return ipRanges.Sum(ipRange => ipRange.Length);
        }

        /// <summary>
        /// Only a FormatException counts as invalid; every parse error of the text, an
        /// out-of-range mask number included, is one.
        /// </summary>
        public static bool IsValidIPRanges(string ipRanges)
        {
            IPRange[] ranges = null;
            if(ipRanges != null)
            {
                try
                {
                    ranges = ParseMultiple(ipRanges);
                }
                catch (FormatException)
                {
                }
            }

            return ranges != null;
        }

        /// <summary>
        /// Used to check if an IP is in the IP range.
        /// </summary>
        /// <param name="ipAddress"> The ip to check.</param>
        public bool IsIPInRange(IPAddress ipAddress)
        {
            long ll = RangeLength();

            byte[] rFirst = First.GetAddressBytes();
            long lFirst =
                rFirst[0] * 256L * 256L * 256L +
                rFirst[1] * 256L * 256L +
                rFirst[2] * 256L +
                rFirst[3];

            byte[] ip = ipAddress.GetAddressBytes();
            long l =
                ip[0] * 256L * 256L * 256L +
                ip[1] * 256L * 256L +
                ip[2] * 256L +
                ip[3];

            // Half-open test: an address is in range when lFirst <= l < lFirst + length.
            return (lFirst <= l) && (lFirst + ll > l);
        }

        #region IEnumerable<IPAddress> Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new IPAddressEnumerator(this);
        }

        public IEnumerator<IPAddress> GetEnumerator()
        {
            return new IPAddressEnumerator(this);
        }

        #endregion

        /// <summary>
        /// Used to get string representation of the IP Range.
        /// Always uses "-"-formatting.
        /// </summary>
        public override string ToString()
        {
            return First + "-" + Last;
        }

        /// <summary>
        /// Equals on this instance of Telvonex.Net.IPRange and another object (instance) of Telvonex.Net.IPRange
        /// by comparing all properties on the two objects.
        /// </summary>
        /// <param name="obj">the Object to compare to.</param>
        /// <returns>True if objects are the same.</returns>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (IPRange)obj;
            // Two ranges are equal when both ends are equal, whichever syntax they were parsed
            // from.
            return (object.Equals(First, other.First) && object.Equals(Last, other.Last));
        }

        /// <summary>
        /// Swaps network order and little-endian order in place; only IPv4 (4 bytes) is accepted.
        /// </summary>
        private static void ReverseBytes(byte[] bytes)
        {
            if (bytes.Length != 4)
            {
                throw new ArgumentException("Should be of length 4.", "bytes");
            }

            byte tmp = bytes[3];
            bytes[3] = bytes[0];
            bytes[0] = tmp;
            tmp = bytes[2];
            bytes[2] = bytes[1];
            bytes[1] = tmp;
        }

        private static uint IPToReversedUInt(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            ReverseBytes(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        private static IPAddress ReversedUIntToIP(uint reversedUInt)
        {
            byte[] bytes = BitConverter.GetBytes(reversedUInt);
            ReverseBytes(bytes);
            // The IPAddress(long) constructor reads its value in host (little-endian) order, so
            // the bytes are reversed back into network order first.
            return new IPAddress(BitConverter.ToUInt32(bytes, 0));
        }

        /// <summary>
        /// Returns a hash code combining the first and last address of the range.
        /// </summary>
        public override int GetHashCode()
        {
            return First.GetHashCode() ^ Last.GetHashCode();
        }

        private static IPAddress ParseFirstAddress(string address)
        {
            return ParseAddress(address, "0");
        }

        private static IPAddress ParseLastAddress(string address)
        {
            return ParseAddress(address, "255");
        }

        private static IPAddress ParseAddress(string address, string wildcardReplaceChar)
        {
            string[] groups = address.Split('.');
            if (groups.Length > 4)
            {
                throw new FormatException("Invalid format of address: " + address + " to many groups");
            }

            string[] strAddr = new string[4];

            groups.CopyTo(strAddr, 0);

            bool starFound = false;
            for (int i = 0; i < strAddr.Length; i++)
            {
                // A "*" group allows the trailing groups to be left out; without one, every group
                // up to the fourth must be present.
                if (starFound && strAddr[i] == null)
                {
                    strAddr[i] = wildcardReplaceChar;
                }
                else if (strAddr[i] == null)
                {
                    throw new FormatException("Invalid format of address: " + address + " - to few groups");
                }
                else if (strAddr[i].Trim() == "*")
                {
                    starFound = true;
                    strAddr[i] = wildcardReplaceChar;
                }
                else
                {
                    strAddr[i] = strAddr[i].Trim();
                }
            }

            return IPAddress.Parse(String.Join(".", strAddr));
        }

        private long RangeLength()
        {
            byte[] rFirst = First.GetAddressBytes();
            byte[] rLast = Last.GetAddressBytes();

            return
                (rLast[0] - rFirst[0]) * 256L * 256L * 256L +
                (rLast[1] - rFirst[1]) * 256L * 256L +
                (rLast[2] - rFirst[2]) * 256L +
                (rLast[3] - rFirst[3]) + 1;
        }

        private void ParseRange(string ipRange)
        {
            int posSlash = ipRange.IndexOf('/');
            int posDash = ipRange.IndexOf('-');

            // A range can use either "/" or "-", never both in the same entry.
            if ((posSlash > -1) && (posDash > -1))
            {
                throw new FormatException("Invalid IP range format :" + ipRange);
            }

            if (posSlash > -1)
            {
                //  Mask
                ParseSubnetRange(ipRange.Substring(0, posSlash), ipRange.Substring(posSlash + 1));
            }
            else if (posDash > -1)
            {
                // Range
                ParseTwoRange(ipRange.Substring(0, posDash), ipRange.Substring(posDash + 1));
            }
            else
            {
                // Just one
                ParseOneRange(ipRange);
            }
        }

        private void ParseSubnetRange(string address, string subnetMask)
        {
            IPAddress first = ParseFirstAddress(address);

            // Non-numeric text and a number too large for an int both throw FormatException.
            int subnet;
            if (!int.TryParse(subnetMask, NumberStyles.Integer, CultureInfo.InvariantCulture, out subnet) || subnet < 0 || subnet > 32)
            {
                throw new FormatException("Invalid mask number (0-32): " + address + "/" + subnetMask);
            }

            // The address is read big-endian, so the first octet holds the highest bits and the
            // prefix is the top bits: maskFirst keeps the network part and maskLast sets the host
            // part, whether or not the prefix ends on an octet.
            uint ip = IPToReversedUInt(first);
            // C# only uses the low 5 bits of a shift count on uint, so a shift of 32 would move
            // nothing; that is why /0 and /32 are handled separately below.
            uint maskFirst = uint.MaxValue << (32 - subnet);
            uint maskLast = uint.MaxValue >> subnet;

            if (subnet == 0)
            {
                maskFirst = 0;
            }

            if (subnet == 32)
            {
                maskLast = 0;
            }

            First = ReversedUIntToIP(ip & maskFirst);
            Last = ReversedUIntToIP(ip | maskLast);
        }

        private void ParseTwoRange(string firstInRange, string lastInRange)
        {
            IPAddress first = ParseFirstAddress(firstInRange);

            IPAddress last = ParseLastAddress(GetLastPartOfRange(firstInRange, lastInRange));

            byte[] rFirst = first.GetAddressBytes();
            byte[] rLast = last.GetAddressBytes();

            // Version compares its four parts in order, which gives the same ordering as the
            // addresses' octets.
            var vFirst = new Version(rFirst[0], rFirst[1], rFirst[2], rFirst[3]);
            var vLast = new Version(rLast[0], rLast[1], rLast[2], rLast[3]);

            const int FirstBiggerThanLast = 1;
            if (vFirst.CompareTo(vLast) == FirstBiggerThanLast)
            {
                throw new FormatException("IP Range error, first address > last address");
            }

            First = first;
            Last = last;
        }

        private static string GetLastPartOfRange(string firstInRange, string lastInRange)
        {
            if (lastInRange.Contains(".") || firstInRange.Contains("*"))
            {
                return lastInRange;
            }
 
            int lastPartStartIndex = firstInRange.LastIndexOf(".", StringComparison.Ordinal) + 1;
            return firstInRange.Substring(0, lastPartStartIndex) + lastInRange;
        }

        /// <summary>
        /// A single address gives a range of length one; a wildcard address covers every value that
        /// each "*" can take.
        /// </summary>
        private void ParseOneRange(string address)
        {
            First = ParseFirstAddress(address);
            Last = ParseLastAddress(address);
        }

        private class IPAddressEnumerator : IEnumerator<IPAddress>
        {
            private readonly IPRange ipRange;
            private uint firstReversedUInt;

            private long rangeLength;

            private int currentCount;

            public IPAddressEnumerator(IPRange ipRange)
            {
                this.ipRange = ipRange;
                Reset();
            }

            #region IEnumerator Members

            public void Reset()
            {
                firstReversedUInt = IPToReversedUInt(ipRange.First);
                currentCount = -1;
                rangeLength = ipRange.Length;
            }

            public object Current
            {
                get
                {
                    if (currentCount >= 0 && currentCount < rangeLength)
                    {
                        return ReversedUIntToIP((firstReversedUInt + (uint)currentCount));
                    }
                    else
                    {
                        throw new InvalidOperationException("Current not within range");
                    }
                }
            }

            IPAddress IEnumerator<IPAddress>.Current
            {
                get
                {
                    return Current as IPAddress;
                }
            }

            public bool MoveNext()
            {
                // Stops at the last index, so Current is never asked for a position past the
                // range.
                if (currentCount < rangeLength - 1)
                {
                    currentCount++;
                    return true;
                }
                return false;
            }

            ~IPAddressEnumerator()
            {
                this.Dispose(false);
            }

            protected virtual void Dispose(bool disposing)
            {
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }
    }
}
