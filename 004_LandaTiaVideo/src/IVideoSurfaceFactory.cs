using LandaTia.Video.Interfaces;
using System;

namespace LandaTia.Video
{
    /// <summary>
    /// Exports IVideoSurfaces
    /// </summary>
    public interface IVideoSurfaceFactory
    {
        /// <summary>
        /// Amount of time to delay videos being presented
        /// </summary>
        TimeSpan MaxRenderDelay { get; set; }

        /// <summary>
        /// Creates a surface to render video on an image
        /// </summary>
        /// <param name="context"></param>
        /// <param name="viewWidth"></param>
        /// <param name="viewHeight"></param>
        /// <returns></returns>
        IVideoSurface Create(IOscarContext context, int viewWidth, int viewHeight);
    }
}
