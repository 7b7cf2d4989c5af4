/*
 * Requests stream tokens through a callback that reports success, the token and its expiry as a
 * TimeSpan.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public delegate void StreamTokenCallback(bool success, string token, TimeSpan expiry);

    public interface IStreamTokenRequester
    {
        void RequestStreamToken(StreamTokenCallback callback);
    }

    public interface IStreamTokenRequesterFactory
    {
        /// <summary>
        /// Overloads pick a requester by device id or by a local endpoint, each for one camera.
        /// </summary>
        IStreamTokenRequester createRequester(string cameraId, string deviceId);
        IStreamTokenRequester createRequester(string cameraId, System.Net.IPEndPoint localEndPoint);
    }
}
