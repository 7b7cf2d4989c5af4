/*
 * Exposes an OsdInfo's two visibility flags to the view as properties, and two commands that flip
 * them. Each setter writes straight into the wrapped OsdInfo and raises a change notification. The
 * commands are created on first read and reused after that.
 */
using System.Windows.Input;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels
{
    public class OsdSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// All state lives in this object, so other holders of the same OsdInfo see every change
        /// made here.
        /// </summary>
        private readonly OsdInfo osdInfo;
        private ICommand toggleCameraName;
        private ICommand toggleOsdCommand;

        public OsdSettingsViewModel (OsdInfo osdInfo)
        {
            this.osdInfo = osdInfo;
        }

        public ICommand ToggleOsd { get { return toggleOsdCommand ?? (toggleOsdCommand = new RelayCommand(param => OsdVisible = !OsdVisible)); } }

        public ICommand ToggleCameraName { get { return toggleCameraName ?? (toggleCameraName = new RelayCommand(param => CameraNameVisible = !CameraNameVisible)); } }

        public bool OsdVisible { get { return osdInfo.OsdVisible; } set { osdInfo.OsdVisible = value; OnPropertyChanged("OsdVisible"); } }

        public bool CameraNameVisible { get { return osdInfo.CameraNameVisible; } set { osdInfo.CameraNameVisible = value; OnPropertyChanged("CameraNameVisible"); } }
    }
}
