namespace WinSpotMonitor.Model
{
    /// <summary>
    /// A layout of panes on a grid of Rows x Columns cells; a pane may span cells.
    /// </summary>
    public class Division
    {
        private readonly int[,] panes;

        /// <param name="panes">Row, column, row span and column span of each pane, in pane order.</param>
        public Division(int rows, int columns, int[,] panes)
        {
            Rows = rows;
            Columns = columns;
            this.panes = panes;
        }

        /// <summary>
        /// size x size panes of one cell each.
        /// </summary>
        public static Division Uniform(int size)
        {
            var panes = new int[size * size, 4];
            for (int i = 0; i < size * size; i++)
            {
                panes[i, 0] = i / size;
                panes[i, 1] = i % size;
                panes[i, 2] = 1;
                panes[i, 3] = 1;
            }
            return new Division(size, size, panes);
        }

        public int Rows { get; private set; }

        public int Columns { get; private set; }

        public int NumPanes
        {
            get { return panes.GetLength(0); }
        }

        /// <summary>
        /// The stream quality of a pane of one cell: high for the single full-screen pane, else
        /// low.
        /// </summary>
        public string DefaultStream
        {
            get { return Rows * Columns == 1 ? Constants.CAM_STREAM_HIGH : Constants.CAM_STREAM_LOW; }
        }

        public PanePosition GetPanePosition(int pane)
        {
            return new PanePosition(panes[pane, 0], panes[pane, 1], panes[pane, 2], panes[pane, 3]);
        }
    }

    public class PanePosition
    {
        public PanePosition(int row, int column, int rowSpan, int columnSpan)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        public int RowSpan { get; private set; }
        public int ColumnSpan { get; private set; }
    }
}
