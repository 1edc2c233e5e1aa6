/*
 * Holds one UDP discovery message: source IP, message type and sending application from the UDP
 * enumerations, flags, version, hosted company count, uptime, last-seen time and machine name.
 */
using System;

namespace teldaLix
{
    public class DiscoveryMessage
    {
        public string sourceIp;
        public UdpMessage messageType;
        public UdpClass param;
        public uint startupFlags;
        public uint flags;
        public string version;
        public string connectedToIp;
        public Int16 dsHostedCompanies;
        public uint processUpTimeMins;
        public DateTime lastSeen;
        public string machineName;
     }
}
