/*
 * A disposable stream handle exposing a Disconnected event; playback groups collect these.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public interface IStreamController : IDisposable
    {
        event System.EventHandler Disconnected;
    }
}
