using System;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Lets a subscriber run code before each video render pass.
    /// </summary>
    public interface IVideoRenderInfo
    {
        /// <summary>
        /// Fires before render of video.
        /// </summary>
        event EventHandler PreRender;
    }
}
