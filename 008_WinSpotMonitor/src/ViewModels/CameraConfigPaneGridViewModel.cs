/*
 * Builds the camera configuration panes for the selected screen division and keeps their grid
 * placement and stream quality in step. ChangeDivision recreates one pane per division pane, each
 * positioned by the division and sharing the same camera list, then raises property changes and
 * UpdatedGridRowsColumns so the view can rebuild its grid definitions. The chosen stream quality
 * is stored so it is applied again whenever panes are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using LandaTia.Core;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    public class CameraConfigPaneGridViewModel : ViewModelBase, ICameraConfigPaneGridViewModel
    {
        private DivisionItemViewModel divisionItemViewModel;
        private System.Collections.Generic.List<Camera> cameras;
        private string streamQuality;

        /// <summary>
        /// Both read the current division, so ChangeDivision must run before these are read.
        /// </summary>
        public double DisplayRows { get { return divisionItemViewModel.Rows; } }
        public double DisplayColumns { get { return divisionItemViewModel.Columns; } }

        public ObservableCollection<ICameraConfigPaneViewModel> CameraConfigPanes { get;}

        public event EventHandler UpdatedGridRowsColumns;

        public CameraConfigPaneGridViewModel(ref System.Collections.Generic.List<Camera> cameras, string streamQuality)
            : base()
        {
            this.cameras = cameras;
            this.CameraConfigPanes = new ObservableCollection<ICameraConfigPaneViewModel>();
            EventNotifier.NotifyEvent(this, UpdatedGridRowsColumns);
            this.streamQuality = streamQuality;
        }

        public void ChangeDivision(DivisionItemViewModel newDivisionItemViewModel)
        {
            // Null or the same division instance is ignored, so repeating a selection does not
            // discard the existing panes.
            if (newDivisionItemViewModel != null && newDivisionItemViewModel != divisionItemViewModel)
            {
                divisionItemViewModel = newDivisionItemViewModel;
                CameraConfigPanes.Clear();
                for (var i = 0; i < divisionItemViewModel.Division.NumPanes; i++)
                {
                    // Passing the shared list lets each pane edit the same camera assignments that
                    // this view model and the view hold.
                    ICameraConfigPaneViewModel configPane = new CameraConfigPaneViewModel(i, ref cameras);
                    SetPosition(i, ref configPane);
                    CameraConfigPanes.Add(configPane);
                    SetStreamQuality(streamQuality);
                }

                OnPropertyChanged("DisplayRows");
                OnPropertyChanged("DisplayColumns");

                EventNotifier.NotifyEvent(this, UpdatedGridRowsColumns);
            }
        }

        private void SetPosition(int paneNum, ref ICameraConfigPaneViewModel configPane)
        {
            var position = divisionItemViewModel.Division.GetPanePosition(paneNum);
            configPane.DisplayRow = position.Row;
            configPane.DisplayColumn = position.Column;
            configPane.DisplayRowSpan = position.RowSpan;
            configPane.DisplayColumnSpan = position.ColumnSpan;
        }

        public void SetStreamQuality(string streamQuality)
        {
            foreach (ICameraConfigPaneViewModel icpViewModel in this.CameraConfigPanes)
            {
                // Default quality is chosen per pane: a pane covering more than one cell, e.g.
                // RowSpan 2 × ColumnSpan 1, gets the high stream, and the rest get the division's
                // default stream.
                if (streamQuality == Constants.DEFAULT_STREAM_QUALITY)
                {
                    if (icpViewModel.IsSpanning())
                        icpViewModel.SetStreamQuality(Constants.CAM_STREAM_HIGH);
                    else
                        icpViewModel.SetStreamQuality(divisionItemViewModel.Division.DefaultStream);
                }
                else
                    icpViewModel.SetStreamQuality(streamQuality);
            }

            this.streamQuality = streamQuality;
        }
    }
}
