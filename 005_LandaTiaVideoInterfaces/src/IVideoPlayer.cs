/*
 * Playback control for live or recorded video: speed, pause, stepping and starting at a time, with
 * PlaybackStateChanged for state changes.
 */
using System;

namespace LandaTia.Video.Interfaces
{
    public enum Direction
    {
        Forwards,
        Backwards
    }

    public enum PlaybackState
    {
        NotStarted,
        Seeking,
        Started,
        Error
    }

    public interface IVideoPlayer
    {
        double Speed { get; set; }
        bool Started { get; }
        PlaybackState State { get; }
        bool IsLive { get; }
        bool Paused { get; }
        DateTime? PlaybackTime { get; }

        event EventHandler PlaybackStateChanged;

        void StartLive();
        /// <summary>
        /// Start and Step take a completeHandler that receives a bool, while StartLive takes none.
        /// </summary>
        void Start(Action<bool> completeHandler, DateTime startTime, bool skipToNext);
        void SetPaused(bool paused);
        void Step(Action<bool> completeHandler, Direction stepDirection);
        void Reset();
    }
}
