/*
 * Contract for a surface with two collections. Render video view models sit in an observable
 * collection and camera videos in a read-only one. Each kind can be added, or removed by index.
 */
using System.Collections.ObjectModel;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.Interfaces
{
    public interface IDivisionSurface
    {
        ObservableCollection<IRenderVideoViewModel> RenderVideoViewModels { get; }
        ReadOnlyObservableCollection<ICameraVideoViewModel> CameraVideos { get; }
        void AddRenderVideoViewModel();
        void AddCameraVideoViewModel();
        void RemoveCameraVideoViewModel(int index);
        void RemoveRenderVideoViewModel(int index);
    }
}
