/*
 * Represents one pane in the camera configuration grid and the camera assigned to it. A pane is
 * identified by a one-based string index that matches Camera.Position in a camera list shared with
 * the other panes, so assigning, clearing or changing the stream of a camera edits that shared
 * list in place. The displayed camera name falls back to the NotDefined resource when no camera
 * matches.
 */
using System.Collections.Generic;
using System.Windows;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    public class CameraConfigPaneViewModel : ViewModelBase, 
        ICameraConfigPaneViewModel
    {
        private System.Collections.Generic.List<Camera> cameras;

        public int DisplayRow { get; set; }
        public int DisplayColumn { get; set; }
        public int DisplayRowSpan { get; set; }
        public int DisplayColumnSpan { get; set; }

        public string PaneIndex { get; }

        private string cameraName;
        public string CameraName { get { return cameraName; } }

        private string streamQuality = "";

        public CameraConfigPaneViewModel(int paneIndex, ref System.Collections.Generic.List<Camera> cameras)
            : base()
        {
            DisplayColumnSpan = 1;
            DisplayRowSpan= 1;

            this.cameras = cameras;
            // One-based and stored as text to match Camera.Position, e.g. pane index 0 becomes
            // "1".
            PaneIndex = (paneIndex + 1).ToString();
            cameraName = Application.Current.TryFindResource("NotDefined") as string;

            var cam = cameras.Find(f => f.Position == PaneIndex);
            if (cam != null)
            {
                cameraName = cam.Name;
                OnPropertyChanged("CameraName");
            }
        }

        internal void SetCamera(CameraInfoDef camInfo)
        {
            this.cameraName = camInfo.Name;

            int index = cameras.FindIndex(f => f.Position == PaneIndex);

            Camera cam = new Camera()
            {
                Position = PaneIndex,
                Id = camInfo.ID,
                Name = camInfo.Name,
                StreamName = streamQuality
            };

            // Replaces the first entry for this position, or adds one if none exists.
            if (index >= 0)
                cameras[index] = cam;
            else
                cameras.Add(cam);

            OnPropertyChanged("CameraName");
        }

        internal void ClearCamera()
        {
            int index = cameras.FindIndex(f => f.Position == PaneIndex);
            // There is nothing to clear when no camera has this position; the displayed name is
            // then left unchanged.
            if (index < 0)
                return;

            cameras.RemoveAt(index);
            this.cameraName = Application.Current.TryFindResource("NotDefined") as string;
            OnPropertyChanged("CameraName");
        }

        public void SetStreamQuality(string streamQuality)
        {
            var cam = cameras.Find(f => f.Position == PaneIndex);
            if (cam != null)
                cam.StreamName = streamQuality;

            // Kept so that a camera assigned later by SetCamera gets the same stream name.
            this.streamQuality = streamQuality;
        }

        public bool IsSpanning()
        {
            return DisplayRowSpan * DisplayColumnSpan > 1;
        }
    }
}
