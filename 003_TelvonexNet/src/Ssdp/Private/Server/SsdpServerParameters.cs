using Telvonex.Net.Ssdp.Private.Common;
using System;
using System.Collections.Generic;

namespace Telvonex.Net.Ssdp.Private.Server
{
    internal class SsdpServerParameters
    {
        /// <summary>
        /// Bundle handed to the notify sender and the search responder. The same client sequence is
        /// shared, so both work on the same sockets.
        /// </summary>
        public SsdpServerParameters(
            SsdpServerSettings serverSettings, 
            IEnumerable<ISsdpClient> clients, 
            Random randomGenerator)
        {
            ServerSettings = serverSettings;
            Clients = clients;
            RandomGenerator = randomGenerator;
        }

        /// <summary>
        /// Configuration which is specific for the ssdp server.
        /// </summary>
        public SsdpServerSettings ServerSettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Network UDP clients
        /// </summary>
        public IEnumerable<ISsdpClient> Clients
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Generator for generating random numbers for use by the SSDP server.
        /// </summary>
        public Random RandomGenerator
        {
            get;
            private set;
        }
    }
}
