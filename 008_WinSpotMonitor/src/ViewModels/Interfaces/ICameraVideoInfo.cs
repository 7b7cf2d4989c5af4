using LandaTia.Video;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Provides Camera/Stream information about a cameras video.
    /// </summary>
    public interface ICameraVideoInfo
    {
        /// <summary>
        /// Dvr info for the camera.
        /// </summary>
        IDvrInfo DvrInfo { get; }

        /// <summary>
        /// Information the actual stream.
        /// </summary>
        StreamInfo StreamInfo { get; }

        /// <summary>
        /// The name of the camera
        /// </summary>
        string CameraName { get; }

        /// <summary>
        /// Id for the camera
        /// </summary>
        string CameraId { get; }
    }
}
