/*
 * Pairs a Division with a display name. The Columns and Rows properties read through to the
 * Division on each access.
 */
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels
{
    public class DivisionItemViewModel
    {
        public Division Division { get; private set; }

        public string Name { get; private set; }

        public DivisionItemViewModel(Division division, string name)
        {
            Division = division;
            Name = name;
        }

        public int Columns { get { return Division.Columns; } }

        public int Rows { get { return Division.Rows; } }
    }
}
