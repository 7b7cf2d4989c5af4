/*
 * Code-behind for a camera video control whose only logic is a typed view of its DataContext,
 * which yields null when the context is not a CameraVideoViewModel.
 */
using System.Windows.Controls;
using WinSpotMonitor.ViewModels;
using log4net;
using log4net.Core;

namespace WinSpotMonitor.Views
{
    /// <summary>
    /// Interaction logic for CameraVideoView.xaml
    /// </summary>
    public partial class CameraVideoView : UserControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CameraVideoView));

        public CameraVideoView()
        {
            InitializeComponent();
        }

        public CameraVideoViewModel ViewModel
        {
            get { return this.DataContext as CameraVideoViewModel; }
        }

    }
}
