using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Telvonex.Net
{
    [BestFitMapping(false, ThrowOnUnmappableChar = false)]
    internal static class DnsNativeMethods
    {
        private const int AfInet = 2; // Address family / IPv4

        // By definition
        private const int NiMaxhost = 1025; // Max host name length

        /// GetNameInfoW function
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms738532%28v=vs.85%29.aspx
        [DllImport("Ws2_32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetNameInfoW(ref Sockaddr sa, int salen, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder host, int hostlen, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder serv, int servlen, int flags);

        /// Sockaddr structure
        private struct Sockaddr
        {
            public ushort sin_family; // Address family
            public ushort sin_port; // IP port
            /// <summary>
            /// Sixteen bytes in all, matching sockaddr_in. BitConverter and the struct both use
            /// native byte order, so the address bytes keep network order in memory.
            /// </summary>
            public int sin_addr; // IP address
            public long sin_zero; // not used
        }

        /// <summary>
        /// IPv4 only: the first four address bytes go into an AF_INET sockaddr, so port and padding
        /// stay zero.
        /// </summary>
        public static string GetHostName(IPAddress ipAddress)
        {
            // Create Sockaddr structure
            var sockaddr = new Sockaddr { sin_family = AfInet };

            // Create a byte array from ip
            byte[] addr = ipAddress.GetAddressBytes();

            // Copy 4 bytes to sockaddr structure
            sockaddr.sin_addr = BitConverter.ToInt32(addr, 0);

            // Init receiving buffers
            var myHostname = new StringBuilder(NiMaxhost);

            // Call
            int errorCode = GetNameInfoW(ref sockaddr, Marshal.SizeOf(sockaddr), myHostname, myHostname.Capacity, null, 0, 0);

            // No service name is requested; any nonzero return becomes a Win32Exception.
            if (errorCode != 0)
            {
                throw new Win32Exception(errorCode, "Failed to resolve hostname");
            }

            return myHostname.ToString();
        }
    }
}
