using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for Division1.xaml
    /// </summary>
    public partial class Division1 : UserControl, IDivisionControl
    {
        #region Private Properties
        /// <summary>
        /// The same list instance the caller passed in, not a copy, so edits here reach the
        /// caller's camera list.
        /// </summary>
        private List<Camera> Cameras;//reference to the current list of cameras.
        /// <summary>
        /// Kept so each drop reapplies the last chosen quality.
        /// </summary>
        private string StreamQuality;//Represents stream quality selected
        #endregion
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cameras">Reference of the camera list in the MainWindow</param>
        /// <param name="streamQuality">Stream Quality</param>
        public Division1(ref List<Camera> cameras, string streamQuality)
        {
            // Must precede FindName, which needs the button from the XAML.
            InitializeComponent();
            Cameras = cameras;
            StreamQuality = streamQuality;
            //load any already known cameras with their propper position
            cameras.ForEach(cam =>
                          {
                              // Only "camPosition1" exists here. Cameras at any other position get
                              // null and stay in the list without being shown.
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
                //if stream quality auto default set to highest quality
                if (StreamQuality == Constants.DEFAULT_STREAM_QUALITY)
                {                    
                    // The single tile fills the whole screen, so "Auto - Default" maps to "high".
                    cameraToSet.StreamName = Constants.CAM_STREAM_HIGH;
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
        /// Drop event for any camposition (1) in this Division
        /// </summary>
        /// <param name="sender">button camposition 1</param>
        /// <param name="e">drop event args</param>
        private void camPosition_Drop(object sender, DragEventArgs e)
        {
            Button btn = (Button) sender;
            // Removes the 11-character "camPosition" prefix, which always gives "1" here.
            string positionNum = btn.Name.Remove(0, 11);
            //Check for the right data type (CameraInfoDef)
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
                // With one tile there is no other tile to clear. A drop replaces the entry at
                // position 1, or adds one when none exists. A camera with the same id at another
                // position is left in the list.
                if (foundPos >= 0)
                {
                    //if it did already exist don't add it, simply override that one
                    Cameras[foundPos] = camera;
                }
                else
                {
                    // No entry had position 1 yet.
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
            // "RemoveCam1" gives "1", the only tile.
            MenuItem btn = (MenuItem) sender;
            //removing the menu item prefix to get the position
            string positionNum = btn.Name.Replace("RemoveCam", "");
            // Returns -1 when the tile is empty, and the click does nothing.
            int foundPosition = Cameras.FindIndex(f => f.Position == positionNum);
            //something went wrong, camera not found in list
            if (foundPosition < 0) return;
            //reset the button look
            Button selectedCamPosition = (Button) this.FindName("camPosition" + Cameras[foundPosition].Position);
            // Puts back the "NotDefined" text the tile starts with.
            if (selectedCamPosition != null)
                selectedCamPosition.Content = (String) this.FindResource("NotDefined");
            //remove the camera from the position
            Cameras.RemoveAt(foundPosition);
        }

        #endregion
    }
}
