/*
 * Collects one usable address per network interface, skipping loopback, IPv6 link-local and IPv4
 * link-local addresses.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace LandaTia.Core
{

    public interface INetworkInterfaceInfo
    {
        List<IPAddress> GetInterfacesAddresses();
    }

    public class DefaultNetworkInterfaceInfo : INetworkInterfaceInfo
    {
        private const string Ipv4LinkLocalPrefix = "169.254";

        public List<IPAddress> GetInterfacesAddresses()
        {
            var interfaceAddresses = new List<IPAddress>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIpAddressInformation in networkInterface.GetIPProperties()
                    .UnicastAddresses)
                {
                    if (!IPAddress.IsLoopback(unicastIpAddressInformation.Address)
                        && !unicastIpAddressInformation.Address.IsIPv6LinkLocal
                        && !(unicastIpAddressInformation.Address.ToString().StartsWith(Ipv4LinkLocalPrefix)))
                    {
                        interfaceAddresses.Add(unicastIpAddressInformation.Address);
                        // Stopping at the first match means each interface adds at most one
                        // address, the first in its unicast list. Interfaces without a match add
                        // nothing.
                        break;
                    }
                }
            }

            return interfaceAddresses;
        }
    }
}
