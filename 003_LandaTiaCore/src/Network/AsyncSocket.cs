/*
 * Describes a socket used through callbacks. ReceiveFrom and SendTo start an operation and report
 * its result later through the delegates below, while the other members bind and configure the
 * socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace LandaTia.Core.Network
{
    public interface IAsyncSocket : IDisposable
    {
        EndPoint LocalEndPoint { get; }
        int ReceiveBufferSize { get; set; }

        void Bind(EndPoint endPoint);
        IAsyncResult ReceiveFrom(ReceiveFromCallback callback);
        IAsyncResult SendTo(byte[] buffer, EndPoint remoteEndPoint, SendToCallback callback);
        void SetSocketOption(SocketOptionLevel level, SocketOptionName name, bool value);
        void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value);
        void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value);
    }

    /// <summary>
    /// Receives the data buffer, the byte count, the socket, the sender's endpoint and any error
    /// that was raised.
    /// </summary>
    public delegate void ReceiveFromCallback(byte[] buffer, int length, IAsyncSocket socket, EndPoint endpoint,
        SystemException ex);

    public delegate void SendToCallback(int length, SystemException ex);
}
