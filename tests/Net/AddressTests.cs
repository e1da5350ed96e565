/*
 * Checks IPRange in its prefix, dashed, short-dashed and wildcard forms, with length, indexing,
 * membership, counting and equality. It then checks the address, mask, subnet, link-local and
 * host-name rules of IPAddressValidator, IPAddressHelper and HostNameHelper. Every expected value
 * is written out, so each can be worked by hand.
 */
using System;
using System.Linq;
using System.Net;
using Telvonex.Net;
using Xunit;

namespace Tests.Net
{
    public class AddressTests
    {
        [Fact]
        public void RangesAreParsedAndEnumeratedInEveryForm()
        {
            // One range of each form: prefix, full dashed, last-octet dashed and wildcard.
            var ranges = IPRange.ParseMultiple("192.168.17.5/20,10.0.0.254-10.0.1.1,172.16.4.10-12,10.1.*");

            // /20 keeps the top four bits of the third octet: 17 is 0001 0001, which gives 16, and
            // the block runs to 16+15 = 31. That is 4096 addresses.
            Assert.Equal("192.168.16.0-192.168.31.255", ranges[0].ToString());
            Assert.Equal(4096, ranges[0].Length);
            // Index 255 is the 256th address counted from 192.168.16.0.
            Assert.Equal(IPAddress.Parse("192.168.16.255"), ranges[0][255]);
            Assert.True(ranges[0].IsIPInRange(IPAddress.Parse("192.168.31.255")));
            Assert.False(ranges[0].IsIPInRange(IPAddress.Parse("192.168.32.0")));
            Assert.Equal(new[] { "10.0.0.254", "10.0.0.255", "10.0.1.0", "10.0.1.1" }, ranges[1].Select(a => a.ToString()));
            Assert.Equal(new[] { "172.16.4.10", "172.16.4.11", "172.16.4.12" }, ranges[2].Select(a => a.ToString()));
            Assert.Equal("10.1.0.0-10.1.255.255", ranges[3].ToString());
            // 4096 + 4 + 3 + 65536 = 69639 addresses over the four ranges.
            Assert.Equal(4096 + 4 + 3 + 65536, IPRange.GetNumberOfAddresses(ranges));
            Assert.Equal(ranges[1], new IPRange(IPAddress.Parse("10.0.0.254"), IPAddress.Parse("10.0.1.1")));
        }

        [Theory]
        [InlineData("10.20.30.40/0", "0.0.0.0-255.255.255.255")]
        [InlineData("10.20.30.40/1", "0.0.0.0-127.255.255.255")]
        [InlineData("10.20.30.40/27", "10.20.30.32-10.20.30.63")]
        [InlineData("10.20.30.40/32", "10.20.30.40-10.20.30.40")]
        public void PrefixesGiveTheirNetwork(string range, string expected)
        {
            Assert.Equal(expected, IPRange.Parse(range).ToString());
        }

        [Fact]
        public void MalformedRangesAreRefused()
        {
            // Refused by Parse: an end below its start, a prefix over 32, a prefix mixed with a
            // dash, and a list, which only ParseMultiple and IsValidIPRanges take.
            Assert.Throws<FormatException>(() => IPRange.Parse("1.2.3.10-5"));
            Assert.Throws<FormatException>(() => IPRange.Parse("1.2.3.0/33"));
            Assert.Throws<FormatException>(() => IPRange.Parse("1.2.3.4/8-1.2.3.9"));
            Assert.Throws<FormatException>(() => IPRange.Parse("1.2.3.4,1.2.3.5"));
            // IsValidIPRanges returns false rather than throwing for a trailing comma, three
            // octets or an oversized prefix, and it allows a space after a comma.
            Assert.False(IPRange.IsValidIPRanges("1.2.3.4,"));
            Assert.False(IPRange.IsValidIPRanges("1.2.3"));
            Assert.False(IPRange.IsValidIPRanges("1.2.3.0/99999999999"));
            Assert.True(IPRange.IsValidIPRanges("1.2.3.4, 1.2.*"));
        }

        [Fact]
        public void AddressesAndMasksAreValidatedAgainstTheirSubnet()
        {
            Assert.True(IPAddressValidator.IsValidIPAddress("192.168.1.20", "255.255.255.0"));
            Assert.False(IPAddressValidator.IsValidIPAddress("192.168.1.0", "255.255.255.0"));
            Assert.False(IPAddressValidator.IsValidIPAddress("192.168.1.255", "255.255.255.0"));
            Assert.False(IPAddressValidator.IsValidIPAddress("192.168.1.20", "not a mask"));
            // A first octet of 0 and a zero-padded octet are both refused.
            Assert.False(IPAddressValidator.IsValidIPAddress("0.1.2.3"));
            Assert.False(IPAddressValidator.IsValidIPAddress("192.168.01.2"));
            Assert.True(IPAddressValidator.IsValidSubnetMask("255.255.240.0"));
            // Mask bits must be contiguous ones followed by zeros.
            Assert.False(IPAddressValidator.IsValidSubnetMask("255.0.255.0"));
            Assert.True(IPAddressValidator.IsInSameSubnet("10.0.5.1", "10.0.9.1", "255.255.240.0"));
            Assert.False(IPAddressValidator.IsInSameSubnet("10.0.5.1", "10.0.17.1", "255.255.240.0"));
            Assert.False(IPAddressValidator.IsInSameSubnet("fe80::1", "10.0.5.1", "255.255.240.0"));
            Assert.False(IPAddressValidator.IsIPRangesInSameSubnet("10.0.5.1-10.0.15.9", "fe80::1", "255.255.240.0"));
            Assert.True(IPAddressValidator.IsIPRangesInSameSubnet("10.0.5.1-10.0.15.9,10.0.0.0/20", "10.0.1.1", "255.255.240.0"));
            Assert.False(IPAddressValidator.IsIPRangesInSameSubnet("10.0.5.1-10.0.16.9", "10.0.1.1", "255.255.240.0"));
            Assert.Equal(new[] { IPAddress.Loopback }, IPAddressValidator.FilterOutIPv6(new[] { IPAddress.IPv6Loopback, IPAddress.Loopback }));
        }

        [Fact]
        public void HelpersTellMasksLinkLocalAddressesAndHostNames()
        {
            var helper = new IPAddressHelper();

            // The CIDR length is the number of leading one bits: 20 gives 255.255.240.0.
            Assert.Equal("255.255.240.0", IPAddressHelper.CidrToNetmask(20));
            Assert.Equal("255.0.0.0", IPAddressHelper.CidrToNetmask(8));
            Assert.Equal("255.255.255.255", IPAddressHelper.CidrToNetmask(32));
            Assert.True(helper.IsLinkLocalIpAddress("169.254.3.4"));
            Assert.False(helper.IsLinkLocalIpAddress("169.25.3.4"));
            Assert.False(helper.IsLinkLocalIpAddress("cam.local"));
            // The local IPv4 list excludes loopback addresses.
            Assert.DoesNotContain(helper.LocalIpV4Addresses(), a => IPAddress.IsLoopback(a.Address));
            // The second argument allows a port; 65536 is out of port range, an IPv6 literal is
            // not a host name, and a space is refused.
            Assert.True(HostNameHelper.IsValidHostName("cam.local:8080", true));
            Assert.False(HostNameHelper.IsValidHostName("cam.local:8080", false));
            Assert.False(HostNameHelper.IsValidHostName("cam.local:65536", true));
            Assert.False(HostNameHelper.IsValidHostName("fe80::1", true));
            Assert.False(HostNameHelper.IsValidHostName("bad name", false));
        }
    }
}
