// Stands in for ComponentOne C1.WPF.DataGrid: C1DataGrid as 007 OpticalTesterView(.xaml) uses it, a WPF DataGrid with
// C1's extra top rows, cell indexer, data view and events (declared, never raised: the stand-in merges, deletes, filters
// and sorts nothing of its own), and the types those members pass.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace C1.WPF.DataGrid
{
    public class C1DataGrid : System.Windows.Controls.DataGrid
    {
        public ObservableCollection<DataGridRow> TopRows { get; } = new ObservableCollection<DataGridRow>();

        // The view of the items in their current order and filter.
        public ICollectionView DataSourceView => Items;

        // A cell of a top row shows its column's header.
        public DataGridCell this[DataGridRow row, DataGridColumn column] => new DataGridCell { Value = column.Header };

        public event EventHandler<DataGridMergingCellsEventArgs> MergingCells;

        public event EventHandler<DataGridRowsDeletedEventArgs> RowsDeleted;

        public event EventHandler<DataGridFilterChangedEventArgs> FilterChanged;

        public event EventHandler<DataGridSortChangedEventArgs> SortChanged;
    }

    public class DataGridRow
    {
    }

    public class DataGridColumnHeaderRow : DataGridRow
    {
    }

    public class DataGridCell
    {
        public object Value { get; set; }
    }

    public class DataGridCellsRange
    {
        public DataGridCellsRange(DataGridCell topLeftCell, DataGridCell bottomRightCell)
        {
        }
    }

    public class DataGridColumnHeaderPresenter : ContentControl
    {
    }

    public class DataGridMergingCellsEventArgs : EventArgs
    {
        public void Merge(DataGridCellsRange range)
        {
        }
    }

    public class DataGridRowsDeletedEventArgs : EventArgs
    {
    }

    public class DataGridFilterChangedEventArgs : EventArgs
    {
    }

    public class DataGridSortChangedEventArgs : EventArgs
    {
    }
}
