/*
 * Contract for a pane grid that changes to a given division view model.
 */
namespace WinSpotMonitor.ViewModels.Interfaces
{
    public interface ICameraConfigPaneGridViewModel
    {
        void ChangeDivision(DivisionItemViewModel divisionItemViewModel);
    }
}
