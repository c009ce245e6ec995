using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Console.Core.Sync.Tools
{
    internal static class DnsHelp
    {
        public static string GetFQDN()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();

            // The leading dot stops a host name that merely ends in the same letters, such as
            // "xcorp" for "corp", from matching.
            domainName = "." + domainName;
            if (!hostName.EndsWith(domainName))  // if hostname does not already include domain name
            {
                hostName += domainName;   // add the domain name part
            }

            return hostName;                   // return the fully qualified name
        }
    }
}
