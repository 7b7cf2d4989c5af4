/*
 * Holds the fixed list of layouts a pane can be split into, each a Division paired with its pane
 * count as text. The Uniform(n) entries carry the label n squared: 1, 4, 9, 16, 25 and 49. The
 * other three are 4 by 4 grids given row by row. The field is readonly only as a reference, so the
 * collection's items can still be added, removed or replaced.
 */
using System.Collections.ObjectModel;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels
{
    /// <summary>
    /// The layouts of Constants.DivisionOptions, named by their values; [0] is one camera and [1]
    /// the 2x2 layout. The pane positions are those of the Division*.xaml grids.
    /// </summary>
    public class DivisionsModel
    {
        /// <summary>
        /// In each explicit array the number of rows equals the label: 7, 10 and 13. The products
        /// of each row's last two numbers add up to the 16 cells of the grid. For "7" that is 3 ×
        /// (2·2) + 4 × (1·1) = 16. For "10" it is 2 × 4 + 8 = 16, and for "13" it is 4 + 12 = 16.
        /// </summary>
        public readonly ObservableCollection<DivisionItemViewModel> defaultDivisions = new ObservableCollection<DivisionItemViewModel>
        {
            new DivisionItemViewModel(Division.Uniform(1), "1"),
            new DivisionItemViewModel(Division.Uniform(2), "4"),
            new DivisionItemViewModel(new Division(4, 4, new[,] { { 0, 0, 2, 2 }, { 0, 2, 2, 2 }, { 2, 0, 2, 2 }, { 2, 2, 1, 1 },
                { 2, 3, 1, 1 }, { 3, 2, 1, 1 }, { 3, 3, 1, 1 } }), "7"),
            new DivisionItemViewModel(Division.Uniform(3), "9"),
            new DivisionItemViewModel(new Division(4, 4, new[,] { { 0, 0, 2, 2 }, { 0, 2, 2, 2 }, { 2, 0, 1, 1 }, { 2, 1, 1, 1 },
                { 2, 2, 1, 1 }, { 2, 3, 1, 1 }, { 3, 0, 1, 1 }, { 3, 1, 1, 1 }, { 3, 2, 1, 1 }, { 3, 3, 1, 1 } }), "10"),
            new DivisionItemViewModel(new Division(4, 4, new[,] { { 0, 0, 1, 1 }, { 0, 1, 1, 1 }, { 0, 2, 1, 1 }, { 0, 3, 1, 1 },
                { 1, 0, 1, 1 }, { 1, 1, 2, 2 }, { 1, 3, 1, 1 }, { 2, 0, 1, 1 }, { 2, 3, 1, 1 }, { 3, 0, 1, 1 }, { 3, 1, 1, 1 },
                { 3, 2, 1, 1 }, { 3, 3, 1, 1 } }), "13"),
            new DivisionItemViewModel(Division.Uniform(4), "16"),
            new DivisionItemViewModel(Division.Uniform(5), "25"),
            new DivisionItemViewModel(Division.Uniform(7), "49")
        };
    }
}
