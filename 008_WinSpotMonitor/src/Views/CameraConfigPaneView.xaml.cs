/*
 * Code-behind for a camera slot pane that passes user actions to its view model. A context menu
 * item clears the assigned camera, and dropping a dragged camera definition onto the pane assigns
 * that camera.
 */
using System.Windows;
using System.Windows.Controls;
using WinSpotMonitor.ViewModels;

namespace WinSpotMonitor.Views
{
    /// <summary>
    /// Interaction logic for CameraConfigPaneView.xaml
    /// </summary>
    public partial class CameraConfigPaneView : UserControl
    {
        public CameraConfigPaneView()
        {
            InitializeComponent();
        }

        public CameraConfigPaneViewModel ViewModel
        {
            get { return this.DataContext as CameraConfigPaneViewModel;  }
        }

        private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearCamera();
        }

        private void camPosition_Drop(object sender, DragEventArgs e)
        {
            var button = (Button)sender;
            // A drop that carries any other data type is ignored, and the current camera stays
            // unchanged.
            if (e.Data.GetDataPresent(typeof(CameraInfoDef)))
            {
                var camera = (CameraInfoDef)e.Data.GetData(typeof(CameraInfoDef));
                this.ViewModel.SetCamera(camera);
            }
        }
    
    }
}
