using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WinSpotMonitor.Model;
using WinSpotMonitor.VisualState;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// VideoRenderViewModel is the viewmodel for a render surface. Typically abstracted via IVideoSurfaceManager
    /// </summary>
    public interface IRenderVideoViewModel : IDisposable 
    {
        /// <summary>
        /// Determines if this experience view model is visible on the screen. Experience visible means: the live tab is selected as the primary display surface,
        /// playback tab isn't covering it up, and window isn't minimized.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// One visual state entry for each camera video in this surface.
        /// </summary>
        List<CameraVideoVisualState> VisualState { get; }

        /// <summary>
        /// A bounded collection of cameras to show.
        /// The max cameras shown is determined by the Video SDK's calculation of how many cameras fit
        /// into the players rectangle -- see Player.Cameras.
        /// </summary>
        ObservableCollection<ICameraVideoViewModel> CameraVideos { get; }

        /// <summary>
        /// Fires when a camera pane is removed
        /// </summary>
        event EventHandler<string> CameraPaneRemoved;

        /// <summary>
        /// Adds a CameraContentViewModel to thew ViewModel.
        /// </summary>
        /// <param name="cameraVideo"></param>
        void Add(ICameraVideoViewModel cameraVideo);

        /// <summary>
        /// Re-lays the cameras into the panes of the new division.
        /// </summary>
        void ChangeDivision(DivisionItemViewModel divisionItemViewModel);

        /// <summary>
        /// Removes every camera video from this surface.
        /// </summary>
        void RemoveAllCameras();

        /// <summary>
        /// Renders our video streams on the associated players
        /// </summary> 
        /// <param name="renderingTime"></param>
        void Render(TimeSpan renderingTime);

        /// <summary>
        /// Makes the surface visible again after Hide.
        /// </summary>
        void Show();
        /// <summary>
        /// Hides the surface without clearing its cameras.
        /// </summary>
        void Hide();

        /// <summary>
        /// By default the current stream stays; pass true for replaceCurrent to put the new camera
        /// in place of the current one. The fill mode is passed as an int here.
        /// </summary>
        void StartStreaming(ICameraData camera, StreamName streamName, DvrInfo dvrInfo, int cameraPosition, int fillMode, bool replaceCurrent=false);


        /// <summary>
        /// Clears everything shown on this surface.
        /// </summary>
        void Clear();
    }
}
