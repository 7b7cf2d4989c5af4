using System;
using System.Windows;
using System.Windows.Media;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Interfaces;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    //Primary Surface Interfaces
    public interface IVideoSurfaceManager : IDisposable
    {
        /// <summary>
        /// ImageBrush used for the video surface.
        /// </summary>
        ImageBrush D3DImageBrush { get; }

        /// <summary>
        /// The video display.
        /// </summary>
        IMultiVideoDisplay Display { get; }

        /// <summary>
        /// Surface size of graphics.
        /// </summary>
        Size SurfaceSize { get; }
        /// <summary>
        /// Factory methods below build view models that draw onto this shared surface.
        /// </summary>
        ICameraVideoViewModel CreateCameraVideo(OsdSettingsViewModel osdSettingViewModel);
        IRenderVideoViewModel CreateRenderVideoViewModel(OsdSettingsViewModel osdSettingsViewModel);
        /// <summary>
        /// The division manager is tied to one division surface and to a starting division.
        /// </summary>
        IDivisionManager CreateDivisionManager(Division division, IDivisionSurface divisionSurface);
        /// <summary>
        /// Renders every surface for one frame.
        /// </summary>
        void Render(TimeSpan renderingTime);
        /// <summary>
        /// Sets a new surface size for the graphics.
        /// </summary>
        void Resize(Size size);
    }
}
