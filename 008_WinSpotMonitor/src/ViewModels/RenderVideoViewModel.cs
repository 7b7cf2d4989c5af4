/*
 * Manages the camera panes drawn on one shared video surface. It holds the pane view models, lays
 * them out according to the current division, and drives per-frame rendering and on-screen info
 * refresh. Panes are added with Add. ChangeDivision then requires exactly one pane per division
 * slot before it computes each pane's rectangle with GetPaneRect, and Resize redoes the layout
 * after the surface changes size. Render draws the surface only while some pane has video, and
 * refreshes stream info roughly every 250 ms of rendering time. Nearly every access to the pane
 * collection locks on that collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using log4net;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Model;
using WinSpotMonitor.VisualState;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    public class RenderVideoViewModel : ViewModelBase, IRenderVideoViewModel
    {
        #region Constants

        /// <summary>
        /// Compared with a strict greater-than in Render, so exactly 250 ms since the last refresh
        /// is not yet enough.
        /// </summary>
        private const int OsdUpdateIntervalMilliseconds = 250;

        #endregion

        #region Static Members

        private static readonly ILog Log = LogManager.GetLogger(typeof(RenderVideoViewModel));

        #endregion

        #region Delegates

        private delegate void AddCamera(ICameraVideoViewModel cameraVideo);

        private delegate void ClearCameraVideos();

        #endregion

        #region Member Variables

        private readonly ObservableCollection<ICameraVideoViewModel> cameraVideos;
        private readonly IReactor reactor;
        private readonly IVideoSurfaceManager surfaceManager;
        /// <summary>
        /// Starts at zero, so the first refresh happens once rendering time passes 250 ms.
        /// </summary>
        private TimeSpan lastStreamInfoUpdate = TimeSpan.Zero;
        /// <summary>
        /// Null until ChangeDivision first accepts a division. DisplayRows, DisplayColumns,
        /// StartStreaming and GetPaneRect dereference it, so they need ChangeDivision to have run.
        /// </summary>
        private DivisionItemViewModel divisionItemViewModel;

        #endregion

        #region Properties 'n Events

        public double DisplayHeight { get { return surfaceManager.SurfaceSize.Height; } }
        public double DisplayWidth { get { return surfaceManager.SurfaceSize.Width; } }

        public double DisplayRows { get { return divisionItemViewModel.Rows; } }
        public double DisplayColumns { get { return divisionItemViewModel.Columns; } }

        #endregion

        #region Public functions

        public RenderVideoViewModel(IVideoSurfaceManager surfaceManager, IReactor reactor)
        {
            this.surfaceManager = surfaceManager;
            this.reactor = reactor;

            cameraVideos = new ObservableCollection<ICameraVideoViewModel>();
            EventNotifier.NotifyEvent(this, UpdatedCameraGridRowsColumns);
        }

        #endregion

        #region Implementation of IRenderVideoViewModel

        public event EventHandler<string> CameraPaneRemoved;
        public event EventHandler UpdatedCameraGridRowsColumns;

        public ImageBrush D3DImageBrush { get { return surfaceManager.D3DImageBrush; } }

        public ObservableCollection<ICameraVideoViewModel> CameraVideos { get { return cameraVideos; } }

        public bool IsVisible { get; set; }

        /// <summary>
        /// Builds a snapshot list under the lock, so later changes to the panes do not affect the
        /// returned list.
        /// </summary>
        public System.Collections.Generic.List<CameraVideoVisualState> VisualState { get { lock (CameraVideos) { return cameraVideos.Select(cvvm =>  cvvm.VisualState).ToList(); } } }

        #endregion

        #region Private Functions

        public void Add(ICameraVideoViewModel cameraVideo)
        {
            lock (CameraVideos)
            {
                CameraVideos.Add(cameraVideo);
            }
            // Removal events from this pane are re-raised as CameraPaneRemoved until Clear or
            // disposal unsubscribes the handler.
            cameraVideo.CameraRemoved += OnCameraRemoved;
        }

        public void ChangeDivision(DivisionItemViewModel newDivisionItemViewModel)
        {
            // Passing the same instance as the current one is ignored, so no relayout happens.
            if (newDivisionItemViewModel != null && newDivisionItemViewModel != divisionItemViewModel)
            {
                lock (CameraVideos)
                {
                    // For example, switching to a four-pane division while six panes are held
                    // throws here, before any state changes. Callers must add or clear panes
                    // first.
                    if (newDivisionItemViewModel.Division.NumPanes != CameraVideos.Count)
                    {
                        var errorMsg =
                            string.Format(
                                "Number of panes in Layout ({0}) does not match number of CameraVideos in list ({1})!  CameraVideo list must have correct number of items prior to changing layout.",
                                newDivisionItemViewModel.Division.NumPanes, CameraVideos.Count);
                        Log.Fatal(errorMsg);
                        throw new ArgumentException(errorMsg);
                    }


                    this.divisionItemViewModel = newDivisionItemViewModel;
                    // NumPanes equals the pane count at this point, so every pane gets a new
                    // rectangle.
                    for (int i = 0; i < divisionItemViewModel.Division.NumPanes; ++i)
                    {
                        CameraVideos[i].Resize(GetPaneRect(i, CameraVideos[i]));
                    }

                    OnPropertyChanged("DisplayRows");
                    OnPropertyChanged("DisplayColumns");

                    EventNotifier.NotifyEvent(this, UpdatedCameraGridRowsColumns);
                }
            }
        }

        public void Hide()
        {
            lock (CameraVideos)
            {
                foreach (var cameraVideo in CameraVideos)
                {
                    cameraVideo.Hide();
                }
                IsVisible = false;
            }
        }

        public void Show()
        {
            EventNotifier.NotifyEvent(this, UpdatedCameraGridRowsColumns);
            lock (CameraVideos)
            {
                foreach (var cameraVideo in CameraVideos)
                {
                    cameraVideo.Show();
                }
                IsVisible = true;
            }
        }

        public void StartStreaming(ICameraData camera, StreamName streamName, DvrInfo dvrInfo, int cameraPosition, int fillMode, bool replaceCurrent = false)
        {
            if (replaceCurrent)
            {
                // With replaceCurrent set, nothing is started.
                return;
            }
            lock (CameraVideos)
            {
                // make sure the division has enough span for the camera to sit in.
                // It's possible the user may have dragged the camera into a position that is outside of the Tile's span, that creates the exception
                if (cameraPosition >= divisionItemViewModel.Division.NumPanes)
                {
                    return;
                }

                // cameraPosition is a pane index into the same order that GetPaneRect uses for
                // layout.
                ICameraVideoViewModel video = CameraVideos[cameraPosition];
                video.DisplayFillMode = (FillMode)fillMode;
                video.StartVideoStreaming(camera, streamName, dvrInfo);
            }
        }

        public void RemoveAllCameras()
        {
            lock (CameraVideos)
            {
                foreach (var cameraVideo in CameraVideos)
                {
                    // Each pane runs its own Remove command. The panes stay in the collection;
                    // only Clear or disposal empties it.
                    cameraVideo.Remove.Execute(null);
                }
            }

        }

        public void Clear()
        {
            lock (CameraVideos)
            {
                foreach (var cameraVideo in CameraVideos)
                {
                    // Handlers are detached before the panes are dropped, so a pane still
                    // referenced elsewhere no longer raises CameraPaneRemoved here.
                    cameraVideo.CameraRemoved -= OnCameraRemoved;
                }
                CameraVideos.Clear();
            }
        }

        public void Render(TimeSpan renderingTime)
        {
            bool shouldRender = false;

            // Check all of the camera video streams to determine if this surface
            // contains any active videos.  This prevents any unnecessary rendering
            // if no video is to be displayed
            lock (CameraVideos)
            {
                foreach (var camera in CameraVideos)
                {
                    // Locks are always taken in the same order, the collection first and then the
                    // individual pane.
                    lock (camera)
                    {
                        if (camera.HasVideo)
                        {
                            shouldRender = true;
                            break;
                        }
                    }
                }
            }

            if (shouldRender)
            {
                surfaceManager.Render(renderingTime);
            }

            // Millisecond values are truncated to int. Example: with the last refresh at 0 and
            // renderingTime at 300 ms, 300 > 250, so the panes refresh and 300 becomes the new
            // mark. If renderingTime falls below the mark, the difference is negative and no
            // refresh happens until it climbs back past it.
            if ((int) renderingTime.TotalMilliseconds - (int) lastStreamInfoUpdate.TotalMilliseconds > OsdUpdateIntervalMilliseconds)
            {
                lock (CameraVideos)
                {
                    foreach (var camera in CameraVideos)
                    {
                        lock (camera)
                        {
                            camera.UpdateStreamInfo();
                        }
                    }
                    lastStreamInfoUpdate = renderingTime;
                }
            }
        }

        /// <summary>
        /// Forwards the camera id from the pane's event, with this view model as sender.
        /// </summary>
        private void OnCameraRemoved(object sender, string cameraId)
        {
            EventNotifier.NotifyEvent(this, CameraPaneRemoved, cameraId);
        }

        #endregion

        #region Positioning and Sizing

        public void Resize(Size newSize)
        {
            lock (CameraVideos)
            {
                // The surface is resized first, because GetPaneRect reads the new SurfaceSize.
                surfaceManager.Resize(newSize);
                // The loop runs over the pane count and, like ChangeDivision, relies on
                // divisionItemViewModel being set.
                for (int i = 0; i < CameraVideos.Count; ++i)
                {
                    CameraVideos[i].Resize(GetPaneRect(i, CameraVideos[i]));
                }
            }
        }

        /// <summary>
        /// Cleans up any managed resources
        /// </summary>
        protected override void OnDisposeManagedResources()
        {
            // Each pane is hidden and its handler detached before the collection is cleared.
            lock (CameraVideos)
            {
                foreach (var camera in CameraVideos)
                {
                    camera.CameraRemoved -= OnCameraRemoved;
                    camera.Hide();
                }
                CameraVideos.Clear();
            }
        }

        /// <summary>
        /// Updates the rendering details of cameraVideo based on our layout (coluns and rows) and the property divisionViewModel
        /// </summary>
        private Rect GetPaneRect(int paneNum, ICameraVideoViewModel cameraVideo)
        {
            // The grid cell from the pane index sets only the cell size. For example, pane 5 of 3
            // columns by 2 rows on a 1200 by 800 surface gives col 2 and row 1, so each cell is
            // 400 by 400.
            int col = paneNum % divisionItemViewModel.Columns;
            int row = paneNum / divisionItemViewModel.Columns;

            var displaySize = surfaceManager.SurfaceSize;
            double left = (displaySize.Width * col / divisionItemViewModel.Columns);
            double top = (displaySize.Height * row / divisionItemViewModel.Rows);
            double right = (displaySize.Width * (col + 1) / divisionItemViewModel.Columns);
            double bottom = (displaySize.Height * (row + 1) / divisionItemViewModel.Rows);
            double width = right - left;
            double height = bottom - top;

            var panePosition = divisionItemViewModel.Division.GetPanePosition(paneNum);
            cameraVideo.DisplayRow = panePosition.Row;
            cameraVideo.DisplayColumn = panePosition.Column;
            cameraVideo.DisplayRowSpan = panePosition.RowSpan;
            cameraVideo.DisplayColumnSpan = panePosition.ColumnSpan;

            // The division's pane position then places the rectangle. Continuing the example, a
            // pane at row 0, column 1 spanning 2 by 2 cells yields the rectangle (400, 0, 800,
            // 800).
            top = (height * panePosition.Row);
            left = (width * panePosition.Column);
            bottom = top + (height * panePosition.RowSpan);
            right = left + (width * panePosition.ColumnSpan);

            return new Rect(left, top, (right - left), (bottom - top));
        }

        #endregion
    }
}
