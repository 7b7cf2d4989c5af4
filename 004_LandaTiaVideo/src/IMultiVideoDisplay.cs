/*
 * Declares a display that renders several video panes onto one native surface handle with shared
 * playback control: panes are created, fed streams, selected and removed, while play, pause, step,
 * speed and start time apply to the display as a whole.
 */
using System;
using System.Windows;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video
{
    /// <summary>
    ///     Displays multiple video streams on one surface
    /// </summary>
    public interface IMultiVideoDisplay : IDisposable
    {
        IntPtr Surface { get; }
        bool Paused { get; }
        PlaybackState PlaybackState { get; }
        DateTime? PlaybackTime { get; }
        double Speed { get; set; }
        bool Started { get; }

        event EventHandler StreamingStarted;
        event EventHandler PlaybackStateChanged;

        IVideoPane CreatePane();
        void Pause();
        void Play();
        void RemovePane(IVideoPane videoPane);
        void Render();
        void Render(DateTime presentationTime);
        void Reset();
        void Resize(Size size);
        void SetSelected(IVideoPane videoPane);
        /// <summary>
        /// Start and Step report completion through a bool passed to the callback instead of a
        /// return value.
        /// </summary>
        void Start(Action<bool> startCompleteAction, DateTime startTime, bool skipToNext);
        void StartLive();
        void Step(Action<bool> stepCompleteAction, Direction stepDirection);
        string StartStreaming(StreamInfo streamInfo, IVideoPane videoPane, uint syncId);
        string StartStreaming(string cloudDeviceId, string companyId, StreamInfo streamInfo, IVideoPane videoPane, uint syncId);
    }
}
