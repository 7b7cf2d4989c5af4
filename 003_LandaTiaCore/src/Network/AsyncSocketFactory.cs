/*
 * Lets callers get sockets through an interface; the generic factory returns a new AsyncSocket
 * with the given family, type and protocol on each call.
 */
using System.Net.Sockets;

namespace LandaTia.Core.Network
{
    public interface IAsyncSocketFactory
    {
        IAsyncSocket Create(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType);
    }

    public class GenericAsyncSocketFactory : IAsyncSocketFactory
    {
        public IAsyncSocket Create(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            return new AsyncSocket(addressFamily, socketType, protocolType);
        }
    }
}
