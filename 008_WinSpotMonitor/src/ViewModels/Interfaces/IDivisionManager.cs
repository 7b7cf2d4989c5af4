using System.Collections.ObjectModel;
using WinSpotMonitor.Interfaces;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Controls the active division layout, its paging and which pane is maximized.
    /// </summary>
    public interface IDivisionManager
    {
        /// <summary>
        /// Default divisions. Should include all options of division. Update to add division to all servers.
        /// </summary>
        ObservableCollection<DivisionItemViewModel> DefaultDivisions { get; }
        /// <summary>
        /// The layout now in use.
        /// </summary>
        DivisionItemViewModel CurrentDivisionItemViewModel { get; }
        /// <summary>
        /// The layout to go back to, for example after leaving a maximized pane.
        /// </summary>
        DivisionItemViewModel PreviousDivisionItemViewModel { get; set; }
        /// <summary>
        /// Index of the pane that is currently maximized.
        /// </summary>
        int MaximizedPaneIdx { get; }
        /// <summary>
        /// Page of cameras shown when there are more cameras than the layout has panes.
        /// </summary>
        int SelectedPage { get; set; }

        void MaximizePane(int idx);
        /// <summary>
        /// With the default argument of true, the layout is adjusted to the cameras that are live.
        /// </summary>
        void UpdateDivision(bool adjustBasedOnLiveCameras = true);
        /// <summary>
        /// Chooses a layout by its name.
        /// </summary>
        void ChangeDivision(string divisionName);
        /// <summary>
        /// Used only for restoring a maximized pane... and break when get maximized user data.
        /// </summary>
        /// <param name="division"></param>
        void SetDivision(Division division);
        /// <summary>
        /// Chooses a layout directly from its view model.
        /// </summary>
        void ChangeDivision(DivisionItemViewModel newDivision);
        void RemoveAllCameras();
    }
}
