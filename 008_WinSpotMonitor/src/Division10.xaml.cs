/*
 * A user control that shows camera names on position buttons and keeps a camera list in step as
 * the user drags cameras onto positions or removes them from the context menu. The constructor
 * labels the buttons from the list it is given. A drop or a removal changes that list and the
 * button labels together. After each drop, SetStreamQuality is run again so the new entry gets a
 * stream name. Under the default quality, positions "1" and "2" get the high stream.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    public partial class Division10 : UserControl, IDivisionControl
    {
        /// <summary>
        /// This is the caller's own List object, so every Add, RemoveAt and replacement below also
        /// changes the caller's list.
        /// </summary>
        private List<WinSpotMonitor.Camera> Cameras;
        private string StreamQuality;
        public Division10(ref List<WinSpotMonitor.Camera> cameras, string streamQuality)
        {
            InitializeComponent();

            Cameras = cameras;
            StreamQuality = streamQuality;

            // Buttons are found by the name "camPosition" plus Position; a camera whose position
            // has no matching button stays in the list but is not shown.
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
                // Any quality other than the default is copied as the stream name for every
                // camera, whatever its position.
                if (StreamQuality == Constants.DEFAULT_STREAM_QUALITY)
                {
                    if (cam.Position == "1" || cam.Position == "2")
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
            // Removes the first 11 characters, the length of "camPosition", so a button named
            // camPosition4 gives "4".
            string positionNum = btn.Name.Remove(0,11);
            if (e.Data.GetDataPresent(typeof(CameraInfoDef)))
            {
                CameraInfoDef camInfo = (CameraInfoDef)e.Data.GetData(typeof(CameraInfoDef));
                btn.Content = camInfo.Name;
                int cameraIndex = Cameras.FindIndex(f => f.Position == positionNum);
                var cam = new WinSpotMonitor.Camera
                {
                    Position = positionNum,
                    Id = camInfo.ID,
                    Name = camInfo.Name
                };
                int CameraIndexById = Cameras.FindIndex(f => f.Id == cam.Id);
                // Example: the list holds A at "1" and B at "3". Dropping B on "1" gives
                // cameraIndex 0 and CameraIndexById 1. The "3" button is cleared, B is written at
                // index 0, then index 1 is removed, leaving only B at "1". Replacing or appending
                // first does not move earlier entries, so CameraIndexById still points at the old
                // entry.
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
                // The new Camera carries no stream name, and rerunning the quality rule assigns
                // one.
                SetStreamQuality(StreamQuality);
            }
        }

        private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // The position follows "RemoveCam" in the menu item's name; when no camera sits at
            // that position, the method returns without changing anything.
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
