// Stand-in for the Silverlight SDK's DataGrid, as NetPalp uses it: every item gets a row (nothing is virtualized),
// rows are realized in order when the grid is live and on UpdateLayout(). Bindings are not evaluated.
namespace System.Windows.Controls
{
    using System.Collections;
    using System.Collections.Generic;

    public enum DataGridLengthUnitType
    {
        Pixel,
        SizeToCells
    }

    public struct DataGridLength
    {
        /// <summary>
        /// The unit type is dropped and only the number is kept, so ActualWidth returns that number
        /// as given. The SDK honours SizeToCells and measures its columns.
        /// </summary>
        public DataGridLength(double value, DataGridLengthUnitType type)
            : this()
        {
            this.Value = value;
        }

        public double Value { get; private set; }
    }

    public class DataGridRowEventArgs : EventArgs
    {
        internal DataGridRowEventArgs(DataGridRow row)
        {
            this.Row = row;
        }

        public DataGridRow Row { get; private set; }
    }

    public class DataGridRowEditEndedEventArgs : EventArgs
    {
        internal DataGridRowEditEndedEventArgs(DataGridRow row)
        {
            this.Row = row;
        }

        public DataGridRow Row { get; private set; }
    }

    public class DataGridCell : ContentControl
    {
    }

    public class DataGridRow : Control
    {
        internal int index;
        internal readonly List<DataGridCell> cells = new List<DataGridCell>();

        public int GetIndex()
        {
            return this.index;
        }
    }

    public class DataGridColumn
    {
        internal DataGrid owner;

        public DataGridLength Width { get; set; }

        public double ActualWidth
        {
            get { return this.Width.Value; }
        }

        // The cell's element for a realized row, given the row or its item; null when it is not realized.
        public FrameworkElement GetCellContent(object dataItem)
        {
            DataGridRow row = this.owner == null ? null : this.owner.RowOf(dataItem);
            return row == null ? null : row.cells[this.owner.Columns.IndexOf(this)].Content as FrameworkElement;
        }
    }

    public class DataGridTextColumn : DataGridColumn
    {
    }

    public class DataGrid : Control
    {
        private readonly List<DataGridRow> rows = new List<DataGridRow>();
        private IEnumerable itemsSource;
        private object selectedItem;

        public List<DataGridColumn> Columns { get; } = new List<DataGridColumn>();

        public DataGridColumn CurrentColumn { get; set; }

        // A new source first unloads the realized rows; a live grid realizes the new ones at its next layout.
        public IEnumerable ItemsSource
        {
            get
            {
                return this.itemsSource;
            }

            set
            {
                foreach (DataGridRow row in this.rows)
                {
                    if (this.UnloadingRow != null)
                        this.UnloadingRow(this, new DataGridRowEventArgs(row));
                }
                this.rows.Clear();
                this.itemsSource = value;
                if (this.isLive)
                    Deployment.Current.Dispatcher.BeginInvoke(this.UpdateLayout);
            }
        }

        public object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                if (this.selectedItem == value)
                    return;
                this.selectedItem = value;
                if (this.SelectionChanged != null)
                    this.SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public event EventHandler<DataGridRowEventArgs> LoadingRow;

        public event EventHandler<DataGridRowEventArgs> UnloadingRow;

        public event EventHandler<DataGridRowEditEndedEventArgs> RowEditEnded;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Does nothing, unlike the SDK, which scrolls the item's row and column into view.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column)
        {
        }

        /// <summary>
        /// Returns true without entering edit mode, whereas the SDK's BeginEdit returns false when
        /// no edit could begin.
        /// </summary>
        public bool BeginEdit()
        {
            return true;
        }

        // Ends the edit of the selected item's row.
        public bool CommitEdit()
        {
            DataGridRow row = this.RowOf(this.selectedItem);
            if (row != null && this.RowEditEnded != null)
                this.RowEditEnded(this, new DataGridRowEditEndedEventArgs(row));
            return row != null;
        }

        public override void UpdateLayout()
        {
            if (this.rows.Count == 0 && this.itemsSource != null)
            {
                foreach (DataGridColumn column in this.Columns)
                    column.owner = this;
                foreach (object item in this.itemsSource)
                {
                    DataGridRow row = new DataGridRow();
                    row.index = this.rows.Count;
                    row.DataContext = item;
                    row.Parent = this;
                    foreach (DataGridColumn column in this.Columns)
                    {
                        DataGridCell cell = new DataGridCell();
                        cell.Content = new TextBlock();
                        row.cells.Add(cell);
                    }
                    this.rows.Add(row);
                    if (this.LoadingRow != null)
                        this.LoadingRow(this, new DataGridRowEventArgs(row));
                }
            }
            base.UpdateLayout();
        }

        internal DataGridRow RowOf(object rowOrItem)
        {
            foreach (DataGridRow row in this.rows)
            {
                if (row == rowOrItem || row.DataContext == rowOrItem)
                    return row;
            }
            return null;
        }

        internal override void OnGoingLive()
        {
            this.UpdateLayout();
        }
    }
}
