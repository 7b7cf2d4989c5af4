using LandaTia.Core.Network;
using LandaTia.Video.Interfaces;
using System.Windows;

namespace LandaTia.Video
{
    /// <summary>
    ///     Exports an IMultiVideoDisplay
    /// </summary>
    /// <remarks>Instead of using the MEF constructors, simply get an instance using the Factory.</remarks>
    public interface IMultiVideoDisplayFactory
    {
        /// <summary>
        /// The returned display shares this factory's context container, cloud session and
        /// scheduler.
        /// </summary>
        IMultiVideoDisplay Create(IVideoSurfaceFactory surfaceFactory, IVideoPlaybackGroupFactory playbackGroupFactory, IDnsHelper dnsHelper, int viewWidth, int viewHeight);
    }
}
