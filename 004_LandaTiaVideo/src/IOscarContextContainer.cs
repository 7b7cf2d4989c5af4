/*
 * Declares an owner of a shared context that exposes its volume control, with start, stop and
 * disposal.
 */
using System;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video
{
    public interface IOscarContextContainer : IDisposable
    {
        IOscarContext OscarContext { get; }
        IVolumeControl VolumeControl { get; }
        void Start();
        void Stop();
    }
}
