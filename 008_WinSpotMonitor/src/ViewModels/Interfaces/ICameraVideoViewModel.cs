using System;
using System.Windows;
using System.Windows.Input;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Events;
using WinSpotMonitor.Model;
using WinSpotMonitor.VisualState;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// ViewModel for a camera video.
    /// </summary>
    public interface ICameraVideoViewModel : IDisposable, IVisualState<CameraVideoVisualState>, ICameraVideoInfo
    {
        /// <summary>
        /// Event that occurs when all cameras should be removed.
        /// </summary>
        event EventHandler RemoveAllCameras;

        /// <summary>
        /// Is the video playing.
        /// </summary>
        bool HasVideo { get; }

        /// <summary>
        /// Fired when a camera pane is removed.
        /// </summary>
        event EventHandler<string> CameraRemoved;

        /// <summary>
        /// Current position
        /// </summary>
        Rect Position { get; }

        /// <summary>
        /// Remove command
        /// </summary>
        ICommand Remove { get; }

        /// <summary>
        /// Position in display of camera.
        /// </summary>
        int DisplayRow { get; set; }
        /// <summary>
        /// Position in display of camera.
        /// </summary>
        int DisplayColumn { get; set; }

        /// <summary>
        /// Row span of camera.
        /// </summary>
        int DisplayRowSpan { get; set; }

        /// <summary>
        /// Column span of camera.
        /// </summary>
        int DisplayColumnSpan { get; set; }

        /// <summary>
        /// Format of the media currently playing in this pane.
        /// </summary>
        MediaFormat MediaFormat { get; }

        /// <summary>
        /// OSD model that shows camera name and other OSD info.
        /// </summary>
        IOsdViewModel OsdViewModel { get; }

        /// <summary>
        /// How the video is fitted into its pane.
        /// </summary>
        FillMode DisplayFillMode { get; set; }

        /// <summary>
        /// fires when video display status changes
        /// </summary>
        event EventHandler<VideoDisplayStateEventArgs> VideoDisplayStateChanged;

        /// <summary>
        /// Raised with the view model that received a dropped video.
        /// </summary>
        event EventHandler<ICameraVideoViewModel> VideoDropped;

        /// <summary>
        /// Hide the video player because we are streaming another stream underneath it.
        /// </summary>
        void Hide();

        /// <summary>
        /// External reset of video
        /// </summary>
        /// <param name="position"></param>
        void Resize(Rect position);

        /// <summary>
        /// Show the video player because we streamed another stream finished
        /// </summary>
        void Show();

        /// <summary>
        /// Starts streaming for the specified camera
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="streamName"></param>
        void StartVideoStreaming(ICameraData camera, StreamName streamName, IDvrInfo cameraDvrInfo);
       
        /// <summary>
        /// updates the stream info for the display of data on the screen for bitrate, framrate and other streaming settings
        /// </summary>
        void UpdateStreamInfo();

    /// <summary>
    /// Changes the stream for the currently selected camera
    /// </summary>
    /// <param name="streamName"></param>
    void ChangeStream(StreamName streamName);

    /// <summary>
    /// Disconnects from the currently streamed stream and attempts to reconnect to the new one
    /// </summary>
    /// <param name="selectedStreamName"></param>
        void DisconnectStreamState(StreamName selectedStreamName);

        /// <summary>
        /// Stores the camera and stream so streaming can start later, without starting it now.
        /// </summary>
        void PrepareForFutureStreaming(ICameraData camera, StreamName streamName, IDvrInfo cameraDvrInfo);

        /// <summary>
        /// Current playback status, read from the video library.
        /// </summary>
        MediaStatus GetVideoStatus();
    }
}
