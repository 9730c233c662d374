/*
 * Wraps one sweep table received from the API for display, turning its header fields into a list
 * of labelled properties and its rows into an observable collection of items. Both lists are built
 * once in the constructor and raise change notifications only when replaced by a different
 * instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.OpticalTester;
using Languages;

// ReSharper disable once CheckNamespace
namespace FiberizerWeb.DocumentManagement.Documents
{
    public class SweepTableViewModel : PropertyChangedBase
    {
        public ApiOpticalTesterSweepTable SweepTable { get; }
        /// <summary>
        /// Note and DateTime read through to the wrapped table on every access.
        /// </summary>
        public string Note => SweepTable.Note;
        public string DateTime => SweepTable.DateTime;

        private ObservableCollection<FlexItem2> _rows;
        public ObservableCollection<FlexItem2> Rows
        {
            get => _rows;
            set
            {
                if (_rows == value)
                    return;

                _rows = value;
                NotifyOfPropertyChange(() => Rows);
            }
        }

        private List<IFlexProp> _props;
        public List<IFlexProp> Props
        {
            get => _props;
            set
            {
                // List equality here is by reference, so assigning a new list with identical
                // contents still notifies.
                if (Equals(value, _props))
                    return;
                
                _props = value;
                NotifyOfPropertyChange(() => Props);
            }
        }

        public SweepTableViewModel(ApiOpticalTesterSweepTable sweepTable)
        {
            SweepTable = sweepTable;
            // Capacity matches the row count, or zero when Rows is null.
            var items = new List<FlexItem2>(SweepTable.Rows?.Count ?? 0);

            // With null Rows the loop is skipped and Rows ends up an empty collection, not null.
            if (SweepTable.Rows != null)
            foreach (var row in SweepTable.Rows)
            {
                items.Add(new FlexItem2(row));
            }


            // The budget comes from the first row only; with no rows it shows null.
            Props = new List<IFlexProp>
            {
                new FlexProp(null, sweepTable.SweepTableIndex.ToString()) {Description = Strings.IDS_Sweep_table_index},
                new FlexProp(null, sweepTable.SweepTableName) {Description = Strings.IDS_Sweep_table_name},
                new FlexProp(null, sweepTable.DateTime) {Description = Strings.IDS_Date_time},
                new FlexProp(null, sweepTable.Note) {Description = Strings.IDS_Note},
                new FlexProp(null, sweepTable.Rows != null && sweepTable.Rows.Count > 0 ? sweepTable.Rows[0].BudgetDb.ToString() : null) {Description = Strings.IDS_Budget_db},
            };

            Rows = new ObservableCollection<FlexItem2>(items);
        }
    }
}
