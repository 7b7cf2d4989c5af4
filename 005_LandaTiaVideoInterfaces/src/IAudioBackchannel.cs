/*
 * Sends timestamped audio bytes to cameras, either a whole array or an offset and count slice of
 * one.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public interface IAudioBackchannel : IDisposable
    {
        void Send(DateTime timestamp, byte[] data);
        void Send(DateTime timestamp, byte[] data, int offset, int count);
    }
}
