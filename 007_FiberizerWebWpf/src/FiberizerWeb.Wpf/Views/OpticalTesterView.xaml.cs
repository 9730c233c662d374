/*
 * Code-behind for a WPF view that shows optical tester results in a C1DataGrid with a two-row
 * column header. It hides measurement columns that hold no data and shows the threshold column
 * only while the OLTS threshold checker is enabled. It also merges header cells whose text matches
 * and swaps some header captions for translated strings. Row deletes, filtering and sorting hand
 * the grid's current item list to the view model, and Delete, Ctrl+Z and Ctrl+Y drive the view
 * model's undo stack. A flag mutes those grid events for a short time after the flex grid's items
 * source changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using C1.WPF.DataGrid;
using C1.WPF.FlexGrid;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Shared.Infrastructure;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Brasazo.SorExaminer.EventsTable;

namespace FiberizerWeb.Views
{
    public partial class OpticalTesterView
    {
        /// <summary>
        /// Top header row at index 0 and bottom row at index 1; the merging handler depends on this
        /// order.
        /// </summary>
        private readonly DataGridColumnHeaderRow[] _headerColumnRows;
        private readonly INotifyOltsThresholdChecker _thresholdChecker;
        private IDisposable _subscription;
        /// <summary>
        /// Starts true, so grid events raised while the view first loads are ignored until an
        /// items-source change clears it.
        /// </summary>
        private bool _ignoreDataGridEvents = true;

        public OpticalTesterView()
        {
            InitializeComponent();
            _headerColumnRows = new[] {TopColumnHeaderRow, BottomColumnHeaderRow};
            _thresholdChecker = IoC.Get<INotifyOltsThresholdChecker>();
            // Re-evaluates column 12 whenever OltsThresholdsUpdated is raised, using the same rule
            // as the data-context handler.
            _subscription = _thresholdChecker.TrackProp()
                .RegisterHandler(x => x.OltsThresholdsUpdated,
                    x => _dataGridEditMode.Columns[12].Visibility = _thresholdChecker.IsEnabledForOlts ? Visibility.Visible : Visibility.Collapsed);
        }

        private void _flexProps_OnItemsSourceChanged(object sender, EventArgs e)
        {
            // Set before resetting the selection, so sort or filter events caused by the reload do
            // not reach the view model as user changes.
            _ignoreDataGridEvents = true;
            ((C1FlexGrid) sender).SelectedIndex = 0;
            // The flag is cleared on a thread-pool task after 0.1 s; grid events raised inside
            // that window are dropped.
            Task.Run( async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(0.1));
                _ignoreDataGridEvents = false;
            });
        }

        private void _dataGridEditMode_OnRowsDeleted(object sender, DataGridRowsDeletedEventArgs e)
        {
            HandleIsDirtyState(sender);
        }

        private void _dataGridEditMode_OnFilterChanged(object sender, DataGridFilterChangedEventArgs e)
        {
            HandleIsDirtyState(sender);
        }

        private void _dataGridEditMode_OnSortChanged(object sender, DataGridSortChangedEventArgs e)
        {
            HandleIsDirtyState(sender);
        }

        private void HandleIsDirtyState(object sender)
        {
            if (_ignoreDataGridEvents)
            {
                return;
            }
            // Copies the grid's data source view in its current filtered and sorted order; the
            // foreach casts every item to FlexItem.
            C1DataGrid dataGrid = (C1DataGrid)sender;
            OpticalTesterViewModel vm = (OpticalTesterViewModel)dataGrid.DataContext;
            var collectionView = dataGrid.DataSourceView;
            List<FlexItem> flexItems = new List<FlexItem>();
            foreach (FlexItem item in collectionView)
            {
                flexItems.Add(item);
            }

            // While editing, the list becomes the edit result and the view model is marked dirty;
            // otherwise only the read-view result is replaced.
            if (vm.IsEditing)
            {
                vm.IsDirty = true;
                vm.EditResult = flexItems;
            }
            else
            {
                vm.ReadViewChangedResult = flexItems;
            }
        }

        /// <summary>
        /// Vertical merges come first: a column whose top and bottom header texts are equal becomes
        /// one tall header cell.
        /// </summary>
        private void _dataGridEditMode_OnMergingCells(object sender, DataGridMergingCellsEventArgs e)
        {
            C1DataGrid display = _dataGridEditMode;
            DataGridColumnHeaderRow[] headerColumns = _headerColumnRows;
            var columns = display.Columns;

            foreach (var column in columns)
            {
                if (display[headerColumns[0], column].Value.ToString() == display[headerColumns[1], column].Value.ToString())
                {
                    var rng = new DataGridCellsRange( display[headerColumns[0], column], display[headerColumns[1], column]);
                    e.Merge(rng);
                }
            }

            // For example, top texts A, A, B, C, C: i=0 stops at j=2 and merges 0–1; i=2 stops at
            // j=3 with no merge; i=3 runs to j=5 and merges 3–4. Setting i to j visits each run
            // once.
            for (int i = 0; i < columns.Count; ) // Adjacent top header cells with the same text
                                                 // are merged horizontally
            {
                var flag = false;
                int j = i + 1;
                for (; j < columns.Count; j++)
                {
                    if (display[headerColumns[0], columns[i]].Value.ToString() != display[headerColumns[0], columns[j]].Value.ToString()) break;
                    flag = true;
                }
                if (flag)
                {
                    var rng = new DataGridCellsRange(display[headerColumns[0], columns[i]], display[headerColumns[0], columns[j - 1]]);
                    e.Merge(rng);
                }
                i = j;
            }
        }

        private void _dataGridEditMode_OnKeyDown(object sender, KeyEventArgs e)
        {
            var grid = (C1DataGrid) sender;
            var vm = (OpticalTesterViewModel)grid.DataContext;

            // Keys are ignored outside edit mode.
            if (!vm.IsEditing) return;

            if (e.Key == Key.Delete)
            {
                // The selected rows are pushed onto the undo stack. e.Handled is left unset, so
                // the key still reaches the grid.
                var items = grid.SelectedItems.OfType<FlexItem>().ToArray();
                if (items.Length != 0)
                    vm.PushIntoUndoStack(items);
                return;
            }
            
            // The Ctrl test masks the modifiers, so Ctrl+Shift+Z also counts as undo.
            if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (vm.CanUndo)
                    vm.Undo();
                return;
            }

            if (e.Key == Key.Y && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && vm.CanRedo)
            {
                vm.Redo();
            }
        }

        private void _dataGridEditMode_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = (sender as C1DataGrid)?.DataContext as OpticalTesterViewModel;
            if (vm == null) return;

            // Columns 4–7 show A→B values and 8–11 show B→A values. If FlexItems is empty, All
            // returns true and all eight columns are hidden.
            var hasNoPosA = vm.FlexItems.All(x => 
                !x.AbLoss.HasValue && 
                !x.AbOrl.HasValue && 
                !x.AbPower.HasValue);

            var hasNoPosB = vm.FlexItems.All(x =>
                !x.BaLoss.HasValue &&
                !x.BaOrl.HasValue &&
                !x.BaPower.HasValue);

            // True when no item has an ORL value in either direction; that alone hides columns 7
            // and 11.
            var hasNoPower = vm.FlexItems.All(x =>
                !x.AbOrl.HasValue && 
                !x.BaOrl.HasValue);

            _dataGridEditMode.Columns[4].Visibility = hasNoPosA ? Visibility.Collapsed : Visibility.Visible;
            _dataGridEditMode.Columns[5].Visibility = hasNoPosA ? Visibility.Collapsed : Visibility.Visible;
            _dataGridEditMode.Columns[6].Visibility = hasNoPosA ? Visibility.Collapsed : Visibility.Visible;
            _dataGridEditMode.Columns[7].Visibility = hasNoPosA || hasNoPower ? Visibility.Collapsed : Visibility.Visible;

            _dataGridEditMode.Columns[8].Visibility = hasNoPosB ? Visibility.Collapsed : Visibility.Visible;
            _dataGridEditMode.Columns[9].Visibility = hasNoPosB ? Visibility.Collapsed : Visibility.Visible;
            _dataGridEditMode.Columns[10].Visibility = hasNoPosB ? Visibility.Collapsed : Visibility.Visible;
            _dataGridEditMode.Columns[11].Visibility = hasNoPosB || hasNoPower ? Visibility.Collapsed : Visibility.Visible;

            _dataGridEditMode.Columns[12].Visibility = _thresholdChecker.IsEnabledForOlts ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Walks the header presenters and replaces the first TextBlock's caption when it equals
        /// one of four literal captions. A caption that has already been translated no longer
        /// matches, so it is skipped on later passes unless its translation equals the literal.
        /// </summary>
        private void FixColumnHeaders()
        {
            foreach (var columnHeaderPresenter in _dataGridEditMode.FindVisualChildren<DataGridColumnHeaderPresenter>().ToArray())
            {
                var textBlock = columnHeaderPresenter.FindFirstChild<System.Windows.Controls.TextBlock>();

                if (textBlock != null)
                {
                    if (textBlock.Text == "Loss")
                    {
                        textBlock.Text = "IDS_LTS_IL".Translate();
                    }
                    else if (textBlock.Text == "ORL")
                    {
                        textBlock.Text = "IDS_LTS_ORL".Translate();
                    }
                    else if (textBlock.Text == "RefP")
                    {
                        textBlock.Text = "IDS_LTS_RefP".Translate();
                    }
                    else if (textBlock.Text == "Power")
                    {
                        textBlock.Text = "IDS_LTS_Power".Translate();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every layout pass, so header presenters built after the first pass also get
        /// translated captions.
        /// </summary>
        private void _dataGridEditMode_OnLayoutUpdated(object sender, EventArgs e)
        {
            FixColumnHeaders();
        }
    }
}
