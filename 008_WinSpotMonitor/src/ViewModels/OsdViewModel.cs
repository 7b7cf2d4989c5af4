/*
 * Keeps the camera name, resolution and relay flag that a pane's display reads. Every setter goes
 * through ViewModelBase.UpdateProperty, so a change made any way takes the same path.
 * UpdateStreamInfo refills the name and resolution from the current pane and camera, turning a
 * missing one into null, and leaves the relay flag alone. Clear resets all three values, so an
 * emptied pane also drops its relay warning.
 */
using System.Windows;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    /// <summary>
    /// What a pane's on-screen display shows: the camera name, the stream's resolution and the
    /// relay warning.
    /// </summary>
    public class OsdViewModel : ViewModelBase, IOsdViewModel
    {
        private string cameraName;
        private Size? resolution;
        private bool showRelayError;

        public string CameraName
        {
            get { return cameraName; }
            set { UpdateProperty(ref cameraName, value); }
        }

        public Size? Resolution
        {
            get { return resolution; }
            // The setter is private, so outside code changes Resolution only through
            // UpdateStreamInfo or Clear.
            private set { UpdateProperty(ref resolution, value); }
        }

        public bool ShowRelayError
        {
            get { return showRelayError; }
            set { UpdateProperty(ref showRelayError, value); }
        }

        public void UpdateStreamInfo(IVideoPane videoPane, ICameraData camera)
        {
            CameraName = camera != null ? camera.Name : null;
            Resolution = videoPane != null ? videoPane.Resolution : null;
        }

        public void Clear()
        {
            CameraName = null;
            Resolution = null;
            ShowRelayError = false;
        }
    }
}
