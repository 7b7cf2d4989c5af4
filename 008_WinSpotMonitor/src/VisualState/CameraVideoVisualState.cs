/*
 * Plain property bag holding the DVR host name, stream URL, DVR identifiers and camera ID for one
 * video.
 */
namespace WinSpotMonitor.VisualState
{   
    public class CameraVideoVisualState
    {
        public string DvrHostName { get; set; }
        public string StreamUrl { get; set; }
        public string CloudDvrId { get; set; }
        public long DvrId { get; set; }
        public string CameraId { get; set; }
    }
}
