using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for Division4.xaml
    /// </summary>
    public partial class Division4 : UserControl, IDivisionControl
    {
        #region Private Properties
        /// <summary>
        /// The same list instance the caller passed in, not a copy. Changes made here show up in
        /// the caller's camera list.
        /// </summary>
        private List<Camera> Cameras;//reference to the current list of cameras.
        /// <summary>
        /// Kept so that each drop can reapply the last chosen quality to the camera just placed.
        /// </summary>
        private string StreamQuality;//Represents stream quality selected
        #endregion
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameras">List of cameras place into this layout</param>
        /// <param name="streamQuality">Stream quality selected</param>
        public Division4(ref List<Camera> cameras, string streamQuality)
        {
            // Must come before FindName, which needs the tile buttons the XAML creates.
            InitializeComponent();
            Cameras = cameras;
            StreamQuality = streamQuality;
            //place any cameras already known into said position
            cameras.ForEach(cam =>
                          {
                              // Builds names such as "camPosition2". Positions 5 and up have no
                              // tile here, so they give null, are not shown and stay in the list.
                              Button selectedCamPosition = (Button) this.FindName("camPosition" + cam.Position);
                              if (selectedCamPosition != null)
                                  selectedCamPosition.Content = cam.Name;
                          });            
        }
        /// <summary>
        /// Sets the stream quality in cameras
        /// </summary>
        /// <param name="streamQuality">The stream quality</param>
        public void SetStreamQuality(string streamQuality)
        {
            this.StreamQuality = streamQuality;
            foreach (Camera cameraToSet in Cameras)
            {
                // In the two-by-two grid every tile is a quarter of the screen, and "Auto -
                // Default" maps all cameras to "low". Any other value is copied as is.
                if (StreamQuality == Constants.DEFAULT_STREAM_QUALITY)
                {                    
                    cameraToSet.StreamName = Constants.CAM_STREAM_LOW;
                }
                else
                {
                    cameraToSet.StreamName = StreamQuality;
                }
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Drop event for any camposition (1-4) in this Division
        /// </summary>
        /// <param name="sender">button camposition 1-4</param>
        /// <param name="e">drop event args</param>
        private void camPosition_Drop(object sender, DragEventArgs e)
        {
            Button btn = (Button) sender;
            // Removes the 11-character "camPosition" prefix, e.g. "camPosition3" gives "3".
            string positionNum = btn.Name.Remove(0, 11);
            //check for the right type (CameraInfoDef)
            if (e.Data.GetDataPresent(typeof (CameraInfoDef)))
            {
                //get the cameraInfo from the drop data
                CameraInfoDef myCameraInfo = (CameraInfoDef) e.Data.GetData(typeof (CameraInfoDef));
                //edit the button view
                btn.Content = myCameraInfo.Name;
                //Find the position of the current pick
                int foundPos = Cameras.FindIndex(f => f.Position == positionNum);
                //create a camera with from our cameraInfo parameters including the position designated.
                Camera camera = new Camera() {Position = positionNum, Id = myCameraInfo.ID, Name = myCameraInfo.Name};
                //Find the pick of the camera dropped
                int droppedCameraIndex = Cameras.FindIndex(f => f.Id == camera.Id);
                // The dropped camera already occupies a different tile. That tile is cleared and
                // its entry removed, so a camera id appears on one tile only. The new entry goes
                // at the end.
                if ((droppedCameraIndex >= 0) && (droppedCameraIndex != foundPos))
                {
                    //if it did already exist reset it's position to "not defined"
                    Button divBtn = (Button) this.FindName("camPosition" + Cameras[droppedCameraIndex].Position);
                    if (divBtn != null)
                        divBtn.Content = (String) this.FindResource("NotDefined");
                    //Remove Camera that was already defined in another position
                    Cameras.RemoveAt(droppedCameraIndex);
                    //the camera that held this tile is replaced, so its entry goes too
                    Cameras.RemoveAll(f => f.Position == positionNum);
                    //Place it at the end of the list, its been moved to a new position
                    Cameras.Add(camera);
                }
                else if (foundPos >= 0)
                {
                    //if it did already exist don't add it, simply override that one
                    Cameras[foundPos] = camera;
                }
                else
                {
                    // The tile was free and the camera was not placed anywhere before.
                    Cameras.Add(camera);
                }
                //apply stream quality to all cameras
                SetStreamQuality(this.StreamQuality);
            }
        }

        /// <summary>
        /// Click event for remove camera from selected position in this Division
        /// </summary>
        /// <param name="sender">context menu list control</param>
        /// <param name="e">click event</param>
        private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            // The tile number comes from the item name, e.g. "RemoveCam2" gives "2".
            MenuItem btn = (MenuItem) sender;
            //removing the menu item prefix to get the position
            string positionNum = btn.Name.Replace("RemoveCam", "");
            // Returns -1 for an empty tile, and the click then does nothing. Only the first match
            // is removed.
            int foundPosition = Cameras.FindIndex(f => f.Position == positionNum);
            //something went wrong, camera not found in list
            if (foundPosition < 0) return;
            //reset the button look
            Button selectedCamPosition = (Button) this.FindName("camPosition" + Cameras[foundPosition].Position);
            // Puts back the "NotDefined" text that an unused tile shows.
            if (selectedCamPosition != null)
                selectedCamPosition.Content = (String) this.FindResource("NotDefined");
            //remove the camera from the position
            Cameras.RemoveAt(foundPosition);
        }

        #endregion
    }
}
