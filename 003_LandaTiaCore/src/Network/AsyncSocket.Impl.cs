/*
 * Adapts a Socket to IAsyncSocket so that datagram receives and sends report their outcome through
 * a callback. Each ReceiveFrom starts one asynchronous receive into a fresh buffer, and the
 * completion lambda ends it and hands the callback the buffer, the byte count, this socket, the
 * sender and any error. SendTo does the same for one whole buffer. A SystemException during either
 * the start or the end of an operation reaches the callback as the error. Any other exception type
 * propagates.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace LandaTia.Core.Network
{
    /// <summary>
    /// IAsyncSocket over System.Net.Sockets.Socket. ReceiveFrom and SendTo complete through their
    /// callbacks; a failure is handed to the callback instead of being thrown.
    /// </summary>
    public class AsyncSocket : IAsyncSocket
    {
        /// <summary>
        /// One buffer of this size is allocated per receive. That covers the largest possible
        /// datagram payload, so a read is never cut short by the buffer.
        /// </summary>
        private const int MaxDatagramSize = 65536;

        private readonly Socket socket;

        public AsyncSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            socket = new Socket(addressFamily, socketType, protocolType);
        }

        public EndPoint LocalEndPoint
        {
            get { return socket.LocalEndPoint; }
        }

        public int ReceiveBufferSize
        {
            get { return socket.ReceiveBufferSize; }
            set { socket.ReceiveBufferSize = value; }
        }

        public void Bind(EndPoint endPoint)
        {
            socket.Bind(endPoint);
        }

        public IAsyncResult ReceiveFrom(ReceiveFromCallback callback)
        {
            // A new buffer per call means the callback owns it and a later receive never
            // overwrites it.
            var buffer = new byte[MaxDatagramSize];
            // BeginReceiveFrom needs an endpoint of the socket's own address family to fill in.
            // Any-address with port 0 is only a placeholder until EndReceiveFrom supplies the real
            // sender.
            EndPoint remote = new IPEndPoint(
                socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
            try
            {
                return socket.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref remote, result =>
                {
                    EndPoint sender = remote;
                    int length = 0;
                    SystemException error = null;
                    try
                    {
                        // On failure length stays 0, so the callback sees a zero count together
                        // with the error.
                        length = socket.EndReceiveFrom(result, ref sender);
                    }
                    catch (SystemException ex)
                    {
                        error = ex;
                    }
                    callback(buffer, length, this, sender, error);
                }, null);
            }
            catch (SystemException ex)
            {
                // A failure to even start the receive reports synchronously on the caller's
                // thread. The null return tells the caller no operation is pending.
                callback(buffer, 0, this, remote, ex);
                return null;
            }
        }

        public IAsyncResult SendTo(byte[] buffer, EndPoint remoteEndPoint, SendToCallback callback)
        {
            try
            {
                // The whole buffer from offset 0 is sent; the callback gets the byte count
                // EndSendTo reports.
                return socket.BeginSendTo(buffer, 0, buffer.Length, SocketFlags.None, remoteEndPoint, result =>
                {
                    int length = 0;
                    SystemException error = null;
                    try
                    {
                        length = socket.EndSendTo(result);
                    }
                    catch (SystemException ex)
                    {
                        error = ex;
                    }
                    callback(length, error);
                }, null);
            }
            catch (SystemException ex)
            {
                // As with ReceiveFrom, a start failure calls back at once with 0 bytes and returns
                // null.
                callback(0, ex);
                return null;
            }
        }

        public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, bool value)
        {
            socket.SetSocketOption(level, name, value);
        }

        public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value)
        {
            socket.SetSocketOption(level, name, value);
        }

        public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value)
        {
            socket.SetSocketOption(level, name, value);
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }
}
