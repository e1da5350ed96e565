namespace Telvonex.Net.Discovery.Private.Protocol.Bonjour
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Text;
    using Telvonex.Core.Logging;

    internal class BonjourDevice
    {
        public BonjourDevice(IPEndPoint address, string macAddress, IPEndPoint linkLocal = null)
        { 
            this.Address = address;
            this.LinkLocal = linkLocal;
            this.MacAddress = macAddress;
        }

        /// <summary>Gets the address of the bonjour server described in the packet.</summary>
        public IPEndPoint Address { get; private set; }

        /// <summary>Gets the link local address of the bonjour server described in the packet.</summary>
        public IPEndPoint LinkLocal { get; private set; }

        /// <summary>Gets the MAC address of the bonjour server described in the packet.</summary>
        public string MacAddress { get; private set; }
    }

    /// <summary>
    /// Bonjour Packet Parser. The packet is a mDNS query response.  The
    /// query response contains three sections: Header, Name Resource and Name Records.
    /// This parser verifies that the packet is a response to a bonjour query and
    /// extracts the IP address and port number of the bonjour server.
    /// </summary>
    internal class BonjourParser : IBonjourParser
    {
        /// <summary>
        /// The MAC address is found by searching for this text in the packet.
        /// </summary>
        private const string MacAddressKey = "macaddress=";

        private const int NameResourceRecordMinLength = 10;

        /// <summary>
        /// Lowest offset at which the port search can look 14 bytes back without going below 0.
        /// </summary>
        private const int PortRecordOffset = 14;

        /// <summary>
        /// Static, so the logging limit is shared by every parser in the process and is never
        /// reset.
        /// </summary>
        private static int bonjourParseFailureCount;

        /// <summary>Parses the raw bonjour packet into a form that can be easily manipulated.</summary>
        /// <param name="data">The raw bonjour packet data to parse.</param>
        /// <returns>A parsed version of the bonjour packet.</returns>
        public BonjourDevice Parse(byte[] data)
        {
            try
            {
                if (data == null)
                {
                    // Thrown inside the try, so this is caught by the general handler below and
                    // returned as null, not passed on to the caller.
                    throw new ArgumentNullException("data", "The data to parse can not be null.");
                }

                // Only bytes 0 to 7 are checked here. The reads from offset 11 onward are not
                // range-checked, and their IndexOutOfRangeException ends up in the general
                // handler.
                if (data.Length < 8)
                {
                    throw new FormatException("Data does not contain enough information to be parsed.");
                }

                // Make sure this is a response to a mDNS query
                // bit1 [2] - query response flag byte2[0x84] used as a response to a mDNS query
                // bit2 [3] - reserved; all bits must be set to zero
                if (data[2] != 0x84 || data[3] != 0x00)
                {
                    // Any packet that does not carry these flags is treated as "not Bonjour" and
                    // gives null, not an error.
                    return null;
                }

                // Query Response is either 0x01 in the answer section if TELVONEX is using
                // the unsolicited reply OR 0x00 if the response in solicited
                int queryResponse = (data[4] << 8) + data[5];

                if (queryResponse > 0x01)
                {
                    return null;
                }

                // Answer Resource Record (ARR) or 0x00 if not the answer
                // Authority Resource Record (AARR) is zero
                // Additional Resource Record (AARR) must be 0x01 or 0x00
                if (data[6] != 0x00 && data[7] != 0x01)
                {
                    return null;
                }

                // Packet length has been verified due to the parameter check above. 
                // Header = 4 bytes
                // ANSWER SECTION =
                //      Unsolicited - 0x00  = 1 byte
                //      NAME = 5 bytes
                //      *1 16-bit resource type = 2 bytes
                //      Query Type = 2 bytes
                int posNameResourceRecord = 11;

                // Skip the name.
                while (data[posNameResourceRecord] != 0x00)
                {
                    posNameResourceRecord++;
                }

                posNameResourceRecord++;

                // The name loop has already walked past the terminating zero. This check covers
                // only that one byte, not the two bytes read next.
                if (posNameResourceRecord >= data.Length)
                {
                    return null;
                }

                // 16-Bit Resource Type and Type was NULL - value must be 2 bytes
                if (data[posNameResourceRecord] != 0x00 || data[posNameResourceRecord + 1] != 0x0C)
                {
                    return null;
                }

                // Only unsolicited replies with an answer record go through the pointer and type
                // checks. Solicited ones carry on from the position right after the name.
                if (queryResponse == 0x01)
                {
                    // Skip Type and Class.
                    posNameResourceRecord += 4;

                    //Pointer to domain name - c0ac...”telvonex-00408cb15d9a._device-info._tcp.local”
                    if (data[posNameResourceRecord] != 0xc0 && data[posNameResourceRecord + 1] != 0xc0)
                    {
                        return null;
                    }

                    //Skip name
                    posNameResourceRecord += 2;

                    // This isn't really documented well, but there can be different values
                    // here that we still have to handle.  0x0c is defined, and from
                    // observation, 0x00 can also be valid.
                    // In the case of 0x00, the next/last two bits are 0xc0.
                    switch (data[posNameResourceRecord])
                    {
                        case 0x00:
                        case 0x0c:
                            // VAL C0: Verify last 6 bytes of the Name Resource field contains C0 00 10 00 01
                            // (pointer to name 0x0C)
                            // Value is always 12 from Telvonex cameras!  If offset value != 0c it is not a bonjour
                            // device!  12 bit offset from byte 0x0C is 0x0C (24+6=30). Good DnsSafe.
                            break;
                        default:
                            return null;
                    }
                }

                // First parse the data to get the IP addresses
                // See DnsSafe. Network Address Resource Records from byte 30
                BonjourParser.AddressPair bonjourPacketAddresses = ParseAddressesInPacket(data, posNameResourceRecord);

                // In the bonjour packet the ports are stored on THESE values. Always stored on Byte x,y,z + 18  as
                // can be shown by hex decoding a sample bonjour packet.
                int port = ParsePortInPacket(data, posNameResourceRecord);

                // Parse out the mac address.
                string macAddress = ParseMacAddressInPacket(data, posNameResourceRecord);

                IPEndPoint ipEndPoint = null;
                if (bonjourPacketAddresses.IpAddress != null)
                {
                    ipEndPoint = new IPEndPoint(IPAddress.Parse(bonjourPacketAddresses.IpAddress), port);
                }

                IPEndPoint linkLocalEndPoint = null;
                if (bonjourPacketAddresses.AutoIpAddress != null)
                {
                    linkLocalEndPoint = new IPEndPoint(
                        IPAddress.Parse(bonjourPacketAddresses.AutoIpAddress),
                        port);
                }

                return new BonjourDevice(ipEndPoint, macAddress, linkLocalEndPoint);
            }
            catch (FormatException)
            {
                // Format errors are rethrown to the caller. Every other failure becomes null and
                // is logged only at a limited rate.
                throw;
            }
            catch (Exception ex)
            {
                int failureCount = System.Threading.Interlocked.Increment(ref bonjourParseFailureCount);

                // The first two failures are logged. The third is logged with a note that logging
                // stops. After that, failures are silent.
                if (failureCount < 3)
                {
                    Log.Warn("Ungraceful bonjour parse failure. {0}", ex);
                }
                else if (failureCount == 3)
                {
                    Log.Warn(
                        "Ungraceful bonjour parse failure. " +
                        "This problem will not be logged from now on. {0}", ex);
                }

                return null;
            }
        }

        private static BonjourParser.AddressPair ParseAddressesInPacket(byte[] packet, int startOffset)
        {
            string ipAddress = null;
            string autoIpAddress = null;

            // Just to make sure we do not try an index before 0 (minus ten in the
            // for loop below)
            int initial = Math.Max(startOffset, NameResourceRecordMinLength);
            // Starting at 10 or more keeps the lookback down to curByte - 10 at index 0 or above.
            // The bound keeps all four address bytes, up to curByte + 3, in range.
            for (int curByte = initial; curByte < packet.Length - 3; curByte++)
            {
                //Type A - host address records = we only want type A for bonjour - this provides the IPv4 for that hosname
                if (packet[curByte - 2] != 0x00 || packet[curByte - 1] != 0x04)
                {
                    continue;
                }

                //TTL - if the first TTL byte is not 00 or 80
                //Time to live = minimum 1, default 4500, max 4,500,000 (35hours). Allowed to change TTL without consent.
                if (packet[curByte - 8] != 0x00 && packet[curByte - 8] != 0x80)
                {
                    continue;
                }

                //Length - if RDlength does not = 01 == bonjour
                if (packet[curByte - 7] != 0x01)
                {
                    continue;
                }

                //Classification - class 1 is IP there other supported classes for bonjour.
                if (packet[curByte - 10] != 0x00 || packet[curByte - 9] != 0x01)
                {
                    continue;
                }

                // Builds a dotted-quad IPv4 address from four bytes, for example 192.168.0.5.
                string tempIp = packet[curByte]
                     .ToString(CultureInfo.InvariantCulture) + "."
                     + packet[curByte + 1].ToString(CultureInfo.InvariantCulture) + "."
                     + packet[curByte + 2].ToString(CultureInfo.InvariantCulture) + "."
                     + packet[curByte + 3].ToString(CultureInfo.InvariantCulture);

                // Addresses in 169.254 are kept apart as the link-local address. Later matches
                // overwrite earlier ones, so the last address of each kind wins.
                if (tempIp.StartsWith("169.254", StringComparison.Ordinal))
                {
                    autoIpAddress = tempIp;
                }
                else
                {
                    ipAddress = tempIp;
                }

                // Together with the loop's ++, this moves past the four address bytes just read.
                curByte += 3;
            }

            if (ipAddress == null && autoIpAddress == null)
            {
                throw new FormatException("Failed to find any address in the bonjour packet.");
            }

            return new BonjourParser.AddressPair()
            {
                AutoIpAddress = autoIpAddress,
                IpAddress = ipAddress
            };
        }

        private static int ParsePortInPacket(byte[] packet, int startOffset)
        {
            // Just to make sure we do not index before 0 (minus fourteen in the 
            // for loop below) 
            int initial = Math.Max(startOffset, PortRecordOffset);

            // Loop until NRROPLENGHT from last byte to beginning of the packet
            for (int curByte = initial; curByte < packet.Length - 1; curByte++)
            {
                // VAL NRROP: Verify last 12 bytes of the NRR contain 00 21 00 00 xx xx-00-00-00-00-01
                // copy 2 bytes of current byte to port variable.
                if (packet[curByte - 2] != 0x00 || packet[curByte - 1] != 0x00 || packet[curByte - 4] != 0x00 ||
                    packet[curByte - 3] != 0x00)
                {
                    continue;
                }

                if (packet[curByte - 12] != 0x00 && packet[curByte - 12] != 0x80)
                {
                    continue;
                }

                if (packet[curByte - 11] != 0x01 || packet[curByte - 14] != 0x00 ||
                    packet[curByte - 13] != 0x21)
                {
                    continue;
                }

                // The port is big-endian. For example, bytes 0x1F 0x90 give 8080. The first match
                // wins.
                return (packet[curByte] << 8) + packet[curByte + 1];
            }

            throw new FormatException("Failed to find any port number in the bonjour packet.");
        }

        private static string ParseMacAddressInPacket(byte[] packet, int startOffset)
        {
            // Searches only from startOffset onward. A startOffset past the array length makes
            // GetString throw, and that is handled as a general failure, not a FormatException.
            var response = Encoding.ASCII.GetString(packet, startOffset, packet.Length - startOffset);

            var index = response.IndexOf(MacAddressKey, StringComparison.Ordinal);

            if (index != -1)
            {
                // parse out MAC address here
                return response.Substring(index + (MacAddressKey.Length), 12).ToUpperInvariant();
            }

            throw new FormatException("Failed to find a MAC address in the bonjour packet");
        }

        private class AddressPair
        {
            public string IpAddress { get; set; }

            public string AutoIpAddress { get; set; }
        }
    }
}
