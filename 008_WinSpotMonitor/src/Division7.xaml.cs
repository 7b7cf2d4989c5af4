using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for Division7.xaml
    /// </summary>
    public partial class Division7 : UserControl, IDivisionControl
    {
        #region Private Properties
        /// <summary>
        /// The same list instance the caller passed in, not a copy. Changes made here are seen by
        /// the caller's camera list.
        /// </summary>
        private List<Camera> Cameras;//reference to the current list of cameras.
        /// <summary>
        /// Kept so each drop can reapply the last chosen quality to the camera just placed.
        /// </summary>
        private string StreamQuality;//Represents stream quality selected
        #endregion
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameras">Reference of the camera list in the MainWindow</param>
        /// <param name="streamQuality">Stream Quality selected</param>
        public Division7(ref List<Camera> cameras, string streamQuality)
        {
            // Must run before FindName, which needs the tile buttons from the XAML.
            InitializeComponent();
            Cameras = cameras;
            this.StreamQuality = streamQuality;
            //place any cameras already known into said position
            cameras.ForEach(cam =>
                          {
                              // Looks up "camPosition" plus the position, e.g. "camPosition6".
                              // Positions 8 and 9 have no tile here, so they give null, are
                              // skipped on screen and stay in the list.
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
                // Under "Auto - Default" the quality follows the tile size. Any other value is
                // copied into StreamName for every camera.
                if (StreamQuality == Constants.DEFAULT_STREAM_QUALITY)
                {
                    //Based on the division layout and camera position set it to a particular stream volume
                    if (cameraToSet.Position == "1" || cameraToSet.Position == "2" || cameraToSet.Position == "3")
                    {
                        // Tiles 1 to 3 each span two rows and two columns, a quarter of the
                        // screen.
                        cameraToSet.StreamName = Constants.CAM_STREAM_HIGH;
                    }
                    else
                    {
                        // Tiles 4 to 7 each take one cell of the four-by-four grid.
                        cameraToSet.StreamName = Constants.CAM_STREAM_LOW;
                    }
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
        /// Drop event for any camposition (1-7) in this Division
        /// </summary>
        /// <param name="sender">button camposition 1-7</param>
        /// <param name="e">drop event args</param>
        private void camPosition_Drop(object sender, DragEventArgs e)
        {
            Button btn = (Button) sender;
            // Drops the 11-character "camPosition" prefix, e.g. "camPosition5" gives "5".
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
                // The camera is already on a different tile. That tile is reset and its entry
                // removed, so one camera id is shown on one tile only. The new entry goes to the
                // end of the list.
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
                    // The tile was empty and this camera had no place yet.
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
            // The number comes from the item name, e.g. "RemoveCam7" gives "7". The XAML names
            // must keep the "RemoveCam" prefix.
            MenuItem btn = (MenuItem) sender;
            //removing the menu item prefix to get the position
            string positionNum = btn.Name.Replace("RemoveCam", "");
            // An empty tile gives -1 and the click does nothing. Only the first entry with this
            // position is removed.
            int foundPosition = Cameras.FindIndex(f => f.Position == positionNum);
            //something went wrong, camera not found in list
            if (foundPosition < 0) return;
            //reset the button look
            Button selectedCamPosition = (Button) this.FindName("camPosition" + Cameras[foundPosition].Position);
            // Resets the text to the "NotDefined" resource, the same content an unused tile starts
            // with.
            if (selectedCamPosition != null)
                selectedCamPosition.Content = (String) this.FindResource("NotDefined");
            //remove the camera from the position
            Cameras.RemoveAt(foundPosition);
        }

        #endregion
    }
}
