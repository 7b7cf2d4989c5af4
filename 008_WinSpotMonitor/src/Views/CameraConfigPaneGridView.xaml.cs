/*
 * Hosts the camera configuration grid: it creates the grid view model over the caller's camera
 * list, selects the default division named by gridName, and keeps the items panel's Grid row and
 * column definitions matching the view model's rows and columns. On Loaded it subscribes to
 * UpdatedGridRowsColumns and builds the definitions once; on Unloaded it detaches. The Grid is
 * found by walking the visual tree from the ItemsControl down to its ItemsPresenter and taking the
 * presenter's first child.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using log4net;
using WinSpotMonitor.Interfaces;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.Views
{
    /// <summary>
    ///     Interaction logic for CameraConfigPaneGridView.xaml
    /// </summary>
    ///
    public partial class CameraConfigPaneGridView : UserControl, IDivisionControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RenderVideoView));

        private ICameraConfigPaneGridViewModel cameraConfigPaneGridViewModel;

        private System.Collections.Generic.List<Camera> cameras;
        private string gridName = "1";
        /// <summary>
        /// Source of the named divisions used to pick the starting layout in the constructor.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<DivisionItemViewModel> defaultDivisions = new DivisionsModel().defaultDivisions;

        public CameraConfigPaneGridView(ref System.Collections.Generic.List<Camera> cameras, string streamQuality, string gridName)
        {
            InitializeComponent();
            this.cameras = cameras;
            this.gridName = gridName;
            cameraConfigPaneGridViewModel = new CameraConfigPaneGridViewModel(ref cameras, streamQuality);
            
            this.DataContext = cameraConfigPaneGridViewModel;
            // First throws if no default division has a Name equal to gridName, so gridName must
            // match one of them.
            cameraConfigPaneGridViewModel.ChangeDivision(defaultDivisions.First(w => w.Name == gridName));
        }

        private CameraConfigPaneGridViewModel ViewModel
        {
            get { return this.DataContext as CameraConfigPaneGridViewModel; }
        }

        private void CameraConfigPaneGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as CameraConfigPaneGridViewModel;
            if (viewModel != null)
            {
                viewModel.UpdatedGridRowsColumns -= this.ViewModelOnUpdatedCameraConfigGridRowsColumns;
                // Removing before adding keeps a single subscription when Loaded fires more than
                // once.
                viewModel.UpdatedGridRowsColumns += this.ViewModelOnUpdatedCameraConfigGridRowsColumns;

                // Set the initial rows and columns in the pane grid
                this.ViewModelOnUpdatedCameraConfigGridRowsColumns(this, new System.EventArgs());
            }
        }

        private void ViewModelOnUpdatedCameraConfigGridRowsColumns(object sender, System.EventArgs args)
        {
            var viewModel = this.DataContext as CameraConfigPaneGridViewModel;
            if (viewModel != null)
            {
                // A failure, such as no Grid being found, is logged here instead of being passed
                // to the caller.
                try
                {
                    // Find the grid and reset the rows and columns based on the view model
                    var itemsControl = ItemsControl;
                    Grid grid = GetConfigGrid(itemsControl);

                    grid.RowDefinitions.Clear();
                    grid.ColumnDefinitions.Clear();
                    // DisplayRows is a double, and each loop pass adds one star-sized row, e.g. 3
                    // gives three rows each taking a third of the height; columns are built the
                    // same way.
                    for (var r = 0; r < viewModel.DisplayRows; r++)
                    {
                        grid.RowDefinitions.Add(new RowDefinition()
                        {
                            Height = new GridLength(1, GridUnitType.Star)
                        });
                    }

                    for (var c = 0; c < viewModel.DisplayColumns; c++)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error("An error occurred preparing config Grid: " + ex.Message);
                }
            }
        }

        private Grid GetConfigGrid(DependencyObject itemsControl)
        {
            // The ItemsPresenter's first visual child is the items panel; it is returned only when
            // that panel is a Grid, otherwise null.
            ItemsPresenter itemsPresenter = (ItemsPresenter)GetVisualChild<ItemsPresenter>(itemsControl);

            if (VisualTreeHelper.GetChild(itemsPresenter, 0) is Grid)
            {
                return VisualTreeHelper.GetChild(itemsPresenter, 0) as Grid;
            }

            return null;
        }

        /// <summary>
        /// Searches for the first UI element child of the specified type
        /// </summary>
        /// <typeparam name="T">Type of element</typeparam>
        /// <param name="parent">Parent of elements being searched</param>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            // Depth-first, pre-order search: each child is tested before its descendants, and the
            // first match in child order is returned, or null if there is none.
            T child;

            child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;

                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        private void CameraConfigPaneGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as CameraConfigPaneGridViewModel;
            if (viewModel != null)
            {
                // Detaching on unload stops the view model's events from reaching this view while
                // it is out of the tree.
                viewModel.UpdatedGridRowsColumns -= this.ViewModelOnUpdatedCameraConfigGridRowsColumns;
            }
        }

        public void SetStreamQuality(string streamQuality)
        {
            // Forwards to the view model; ViewModel is null if DataContext is not a
            // CameraConfigPaneGridViewModel.
            ViewModel.SetStreamQuality(streamQuality);
        }
    }
}
