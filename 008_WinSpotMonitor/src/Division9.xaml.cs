using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for Division9.xaml
    /// </summary>
    public partial class Division9 : UserControl, IDivisionControl
    {
        #region Private Properties
        /// <summary>
        /// The same list instance the caller passed in, not a copy, so every add, remove or replace
        /// here changes the caller's camera list too.
        /// </summary>
        private List<Camera> Cameras;//reference to the current list of cameras.
        /// <summary>
        /// Kept so each drop can reapply the last chosen quality to the newly placed camera.
        /// </summary>
        private string StreamQuality;//Represents stream quality selected
        #endregion
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameras">List of cameras placed into this layout</param>
        /// <param name="streamQuality">Stream quality selected</param>
        public Division9(ref List<Camera> cameras, string streamQuality)
        {
            // Must run first: FindName below can only see the tiles once the XAML has been loaded.
            InitializeComponent();
            Cameras = cameras;
            StreamQuality = streamQuality;
            //place any cameras already known into said position
            cameras.ForEach(cam =>
                          {
                              // Tile names are "camPosition" plus the position, e.g.
                              // "camPosition4". A camera whose position has no tile in this grid
                              // gets null and is left out of the display but stays in the list.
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
                // In a nine-tile grid every tile is small, so "Auto - Default" maps every camera
                // to "low". Any other value is copied as is into StreamName.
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
        /// Drop event for any camposition (1-9) in this Division
        /// </summary>
        /// <param name="sender">button camposition 1-9</param>
        /// <param name="e">drop event args</param>
        private void camPosition_Drop(object sender, DragEventArgs e)
        {
            Button btn = (Button) sender;
            // Strips the 11 characters of "camPosition", e.g. "camPosition7" gives "7". Renaming
            // the buttons would break this.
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
                // The dropped camera already sits on another tile. Its old tile is reset and its
                // old entry removed before the new entry is appended, so an id is kept on one tile
                // only. Dropping it on its own tile falls through to the replace branch.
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
                    // The tile was empty and the camera was not placed anywhere yet.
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
            // The menu item name carries the tile number, e.g. "RemoveCam3" gives "3", so the XAML
            // names must keep this pattern.
            MenuItem btn = (MenuItem) sender;
            //removing the menu item prefix to get the position
            string positionNum = btn.Name.Replace("RemoveCam", "");
            // Only the first camera with this position is removed. An empty tile returns -1 and
            // nothing changes.
            int foundPosition = Cameras.FindIndex(f => f.Position == positionNum);
            //something went wrong, camera not found in list
            if (foundPosition < 0) return;
            //reset the button look
            Button selectedCamPosition = (Button) this.FindName("camPosition" + Cameras[foundPosition].Position);
            // The displayed text goes back to the shared "NotDefined" resource so it matches a
            // tile that was never filled.
            if (selectedCamPosition != null)
                selectedCamPosition.Content = (String) this.FindResource("NotDefined");
            //remove the camera from the position
            Cameras.RemoveAt(foundPosition);
        }

        #endregion
    }
}
