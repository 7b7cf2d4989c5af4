/*
 * Puts DNS lookups behind IDnsHelper; the default forwards to Dns.GetHostAddresses, which resolves
 * names or parses literal addresses.
 */
using System.Net;

namespace LandaTia.Core.Network
{
    public interface IDnsHelper
    {
        IPAddress[] GetHostAddresses(string hostNameOrAddress);
    }

    public class DotNetDnsHelper : IDnsHelper
    {
        public IPAddress[] GetHostAddresses(string hostNameOrAddress)
        {
            return Dns.GetHostAddresses(hostNameOrAddress);
        }
    }
}
