using System.Windows;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Viewmodel for OSD built off a DisplayOsd component from LandaTia.Video.
    /// </summary>
    public interface IOsdViewModel
    {
        /// <summary>
        /// Name of camera shown.
        /// </summary>
        string CameraName { get; set; }
		
		/// <summary>
		/// Current resolution of the video display.
		/// </summary>
		Size? Resolution { get; }

		/// <summary>
		/// Shows or hides the relay error indicator on the OSD.
		/// </summary>
		bool ShowRelayError { get; set; }

        /// <summary>
        /// "Resets" underlying DisplayOsd, fills in title from <see cref="CameraName"/>
        /// </summary>
        /// <param name="videoPane">The video pane information is streaming to.</param>
        /// <param name="camera">The camera streaming.</param>
        void UpdateStreamInfo(IVideoPane videoPane, ICameraData camera);

        /// <summary>
        /// Clears the osd. Typically used when stopping video.
        /// </summary>
        /// <see cref="DisplayOsd.Clear"/>
        void Clear();
    }
}
