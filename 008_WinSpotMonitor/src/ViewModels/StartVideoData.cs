using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    /// <summary>
    /// Drag-and-drop payload that starts a camera's video in the pane it is dropped on.
    /// </summary>
    public class StartVideoData
    {
        public ICameraData Camera { get; set; }
        public StreamName StreamName { get; set; }
        public IDvrInfo DvrInfo { get; set; }
    }
}
