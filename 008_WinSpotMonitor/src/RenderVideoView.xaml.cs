/*
 * Shows a display's rendered video in a window whose DataContext is the view model passed in; the
 * code-behind acts only when that object is a RenderVideoViewModel. While loaded, it listens to
 * UpdatedCameraGridRowsColumns to rebuild the camera grid's rows and columns, and hooks
 * CompositionTarget.Rendering so the view model renders once per WPF frame; unloading removes
 * both. Size changes are passed to the view model. Closing through the button or Escape closes the
 * window and calls ChangeWindowState(false) on the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using WinSpotMonitor.Control;
using WinSpotMonitor.ViewModels;
using GridLength = System.Windows.GridLength;
using GridUnitType = System.Windows.GridUnitType;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for RenderVideoView.xaml
    /// </summary>
    public partial class RenderVideoView
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RenderVideoView));


        public RenderVideoView(ref IRenderVideoViewModel viewModel)
        {
            InitializeComponent();

            // The ViewModel property casts this to RenderVideoViewModel; any other implementation
            // gives null, and the load and event wiring then does nothing.
            DataContext = viewModel;
        }

        /// <summary>
        /// The first ItemsPresenter found depth-first is taken, and its first visual child is
        /// treated as the grid that hosts the items; null if that child is not a Grid.
        /// </summary>
        private Grid GetCameraVideosGrid(DependencyObject itemsControl)
        {
            return VisualTreeHelper.GetChild(GetVisualChild<ItemsPresenter>(itemsControl), 0) as Grid;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            try
            {
                ViewModel.Render(((RenderingEventArgs)e).RenderingTime);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so it does not leave the per-frame
                // callback; the next frame calls Render again.
                Log.ErrorFormat("Exception during video rendering: {0}", ex.Message);
            }
        }
        
        /// <summary>
        /// Searches depth-first, checking each child and then its whole subtree before the next
        /// sibling; returns null when no match exists.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                var visual = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = visual as T;

                if (child == null)
                {
                    child = GetVisualChild<T>(visual);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        private void ViewModelOnUpdatedCameraGridRowsColumns(object sender, EventArgs args)
        {
            if (ViewModel != null)
            {
                // Each row and column gets one star, so they share space equally: 2 rows by 3
                // columns gives six cells, each half the height and a third of the width.
                Grid grid = GetCameraVideosGrid(ItemsControl);
                grid.RowDefinitions.Clear();
                grid.ColumnDefinitions.Clear();

                for (int i = 0; i < ViewModel.DisplayRows; i++)
                {
                    grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
                    {
                        Height = new GridLength(1.0, GridUnitType.Star)
                    });
                }

                for (int i = 0; i < ViewModel.DisplayColumns; i++)
                {
                    grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
                    {
                        Width = new GridLength(1.0, GridUnitType.Star)
                    });
                }
            }
        }

        private RenderVideoViewModel ViewModel
        {
            get { return DataContext as RenderVideoViewModel; }
        }

        private void DisplayGrid_OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ViewModel.Resize(e.NewSize);
        }

        private void RenderVideoView_OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var oldVm = e.OldValue as RenderVideoViewModel;
            if (oldVm != null)
            {
                // Moves the subscription from the old view model to the new one, so a replaced
                // view model no longer resizes this grid.
                oldVm.UpdatedCameraGridRowsColumns -= ViewModelOnUpdatedCameraGridRowsColumns;
            }

            if (ViewModel != null)
            {
                ViewModel.UpdatedCameraGridRowsColumns += ViewModelOnUpdatedCameraGridRowsColumns;
            }
        }

        private void RenderVideoView_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Removing before adding leaves one subscription even if DataContextChanged
                // already added it.
                ViewModel.UpdatedCameraGridRowsColumns -= ViewModelOnUpdatedCameraGridRowsColumns;
                ViewModel.UpdatedCameraGridRowsColumns += ViewModelOnUpdatedCameraGridRowsColumns;

                // The grid is built at once, since the event may have fired before this view
                // subscribed.
                ViewModelOnUpdatedCameraGridRowsColumns(this, new EventArgs());

                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }

        private void RenderVideoView_OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.UpdatedCameraGridRowsColumns -= ViewModelOnUpdatedCameraGridRowsColumns;
            }

            // Rendering is a static event, so the handler must be removed here or it keeps being
            // called after unload.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        private void btnDisplayClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
            OpenMainWindow();
        }

        private void OpenMainWindow()
        {
            var mainWindow = (MainWindow) System.Windows.Application.Current.MainWindow;
            if (mainWindow != null) 
                mainWindow.ChangeWindowState(false);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                OpenMainWindow();
            }
        }
    }
}
