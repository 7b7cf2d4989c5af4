/*
 * A user control that puts camera names on position buttons and keeps a camera list in step with
 * drag-and-drop assignments and context-menu removals. The constructor labels the buttons from the
 * list it receives. Drops and removals update the list entry and the button text together. Every
 * drop runs SetStreamQuality again so the placed camera gets a stream name. Under the default
 * quality, only position "6" gets the high stream.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    public partial class Division13 : UserControl, IDivisionControl
    {
        /// <summary>
        /// This holds the same List object the caller passed in, so the changes made here show up
        /// in the caller's list.
        /// </summary>
        private List<WinSpotMonitor.Camera> Cameras;
        private string StreamQuality;
        public Division13(ref List<WinSpotMonitor.Camera> cameras, string streamQuality)
        {
            InitializeComponent();

            Cameras = cameras;
            StreamQuality = streamQuality;

            // Each camera labels the button named "camPosition" plus its Position; if no such
            // button exists, the camera is kept but not displayed.
            cameras.ForEach(cam => {
                Button control = (Button)this.FindName("camPosition" + cam.Position);
                if (control != null)
                    control.Content = cam.Name;
            });
        }

        public void SetStreamQuality(string streamQuality)
        {
            StreamQuality = streamQuality;
            foreach (var cam in Cameras)
            {
                // A non-default quality is used directly as every camera's stream name.
                if (StreamQuality == Constants.DEFAULT_STREAM_QUALITY)
                {
                    if (cam.Position == "6")
                        cam.StreamName = Constants.CAM_STREAM_HIGH;
                    else
                        cam.StreamName = Constants.CAM_STREAM_LOW;
                }
                else
                {
                    cam.StreamName = StreamQuality;
                }
            }
        }

        private void camPosition_Drop(object sender, DragEventArgs e)
        {
            Button btn = (Button)sender;
            // "camPosition" is 11 characters long, so stripping them leaves the position, e.g.
            // camPosition12 gives "12".
            string positionNum = btn.Name.Remove(0,11);
            if (e.Data.GetDataPresent(typeof(CameraInfoDef)))
            {
                CameraInfoDef camInfo = (CameraInfoDef)e.Data.GetData(typeof(CameraInfoDef));
                btn.Content = camInfo.Name;
                int cameraIndex = Cameras.FindIndex(f => f.Position == positionNum);
                WinSpotMonitor.Camera cam = new WinSpotMonitor.Camera
                {
                    Position = positionNum,
                    Id = camInfo.ID,
                    Name = camInfo.Name
                };
                int CameraIndexById = Cameras.FindIndex(f => f.Id == cam.Id);
                // When the dropped camera already sits at another position, it moves. Example: C
                // is at "2" (index 0) and D is at "6" (index 1). Dropping C on "6" clears the "2"
                // button, stores C at index 1, then removes index 0. The removal happens last
                // because replacing or appending leaves the old index pointing at the old entry.
                if (CameraIndexById >= 0 && CameraIndexById != cameraIndex)
                { // camera already exists so we just need to update it's name and change stream
                    Button control = (Button)this.FindName("camPosition" + Cameras[CameraIndexById].Position);
                    if (control != null)
                        control.Content = (string)this.FindResource("NotDefined");
                    if (cameraIndex >= 0)
                        Cameras[cameraIndex] = cam;
                    else
                        Cameras.Add(cam);
                    Cameras.RemoveAt(CameraIndexById);
                }
                else if (cameraIndex >= 0)
                {
                    Cameras[cameraIndex] = cam;
                }
                else
                { // add camera
                    Cameras.Add(cam);
                }
                // The newly built Camera has no stream name until the quality rule is applied
                // again.
                SetStreamQuality(StreamQuality);
            }
        }

        private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The menu item's name minus "RemoveCam" gives the position, and nothing changes when
            // no camera holds it.
            string positionNum = menuItem.Name.Replace("RemoveCam", "");
            int cameraIndex = Cameras.FindIndex(f => f.Position == positionNum);
            if (cameraIndex < 0)
                return;
            Button button = (Button)this.FindName("camPosition" + Cameras[cameraIndex].Position);
            if (button != null)
                button.Content = (string)this.FindResource("NotDefined");
            Cameras.RemoveAt(cameraIndex);
        }
    }
}
