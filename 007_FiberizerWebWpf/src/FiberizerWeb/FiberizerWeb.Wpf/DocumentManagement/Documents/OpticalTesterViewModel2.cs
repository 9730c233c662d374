/*
 * Shows an optical tester document as a list of sweep tables, each wrapped in a
 * SweepTableViewModel. The metadata fields are turned into eight FlexProp entries.
 * ToApiOpticalTester reads those entries back by position and rebuilds the sweep tables from the
 * view models. Length and port id are kept from the input and written back unchanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerWeb.AbstractUi.Document;
using Languages;

// ReSharper disable once CheckNamespace
namespace FiberizerWeb.DocumentManagement.Documents
{
    public class OpticalTesterViewModel2 : OpticalTesterViewModelBase
    {
        /// <summary>
        /// Neither of these values is shown or edited; they are only returned by
        /// ToApiOpticalTester.
        /// </summary>
        private readonly double? _lengthKm;
        private readonly string _portId;

        private ObservableCollection<SweepTableViewModel> _sweepTables;
        /// <summary>
        /// The guard compares references, so only a different collection instance raises the
        /// notification.
        /// </summary>
        public ObservableCollection<SweepTableViewModel> SweepTables
        {
            get => _sweepTables;
            set
            {
                if (_sweepTables == value)
                    return;
                _sweepTables = value;
                NotifyOfPropertyChange(() => SweepTables);
            }
        }

        /// <summary>
        /// Flattens the rows of all tables. Only an explicit false fails, and no rows at all gives
        /// true.
        /// </summary>
        public bool? IsPass => SweepTables.SelectMany(st => st.Rows).All(x => x.IsPass != false);

        /// <summary>
        /// IsDirty is reset after loading, so a freshly opened document counts as unchanged.
        /// </summary>
        public OpticalTesterViewModel2(IFileEditor fileEditor, ApiOpticalTester opticalTester)
            : base(fileEditor)
        {
            _lengthKm = opticalTester.LengthKm;
            _portId = opticalTester.PortId;

            InitFlexProps(opticalTester);
            InitFlexData(opticalTester);

            IsDirty = false;
        }

        /// <summary>
        /// Props indices 0 to 7 must match the order in InitFlexProps. Only SweepTables is filled,
        /// not Tables.
        /// </summary>
        public override ApiOpticalTester ToApiOpticalTester()
        {
            var apiOpticalTester = new ApiOpticalTester
            {
                JobId = ((FlexProp)Props[0]).Value,
                CableId = ((FlexProp)Props[1]).Value,
                FiberId = ((FlexProp)Props[2]).Value,
                Technician = ((FlexProp)Props[3]).Value,
                DeviceId = ((FlexProp)Props[4]).Value,
                DeviceModel = ((FlexProp)Props[5]).Value,
                DeviceSerialNumber = ((FlexProp)Props[6]).Value,
                CalibrationDate = ((FlexProp)Props[7]).Value,

                SweepTables = new List<ApiOpticalTesterSweepTable>(),
                LengthKm = _lengthKm,
                PortId = _portId
            };

            // Each table keeps its index, name, date and note. Rows are added in their displayed
            // order, with capacity preset to the row count.
            foreach (var st in SweepTables)
            {
                var sweep = new ApiOpticalTesterSweepTable
                {
                    DateTime = st.DateTime,
                    Note = st.Note,
                    SweepTableIndex = st.SweepTable.SweepTableIndex,
                    SweepTableName = st.SweepTable.SweepTableName,
                    Rows = new List<ApiOpticalTesterSweepTableRow>(st.Rows.Count)
                };

                foreach (var row in st.Rows)
                {
                    // Adds each row view model's underlying Row object, not a newly built one.
                    sweep.Rows.Add(row.Row);
                }

                apiOpticalTester.SweepTables.Add(sweep);
            }

            return apiOpticalTester;
        }

        public override void NotifyAll()
        {
            base.NotifyAll();
            NotifyOfPropertyChange(() => IsPass);
        }

        private void InitFlexProps(ApiOpticalTester opticalTester)
        {
            // The position of each entry is the contract with ToApiOpticalTester.
            Props = new List<IFlexProp>
            {
                new FlexProp(this, opticalTester.JobId) {Description = Strings.IDS_Job_ID},
                new FlexProp(this, opticalTester.CableId) {Description = Strings.IDS_Cable_ID},
                new FlexProp(this, opticalTester.FiberId) {Description = Strings.IDS_Fiber_ID},
                new FlexProp(this, opticalTester.Technician) {Description = Strings.IDS_Technician},
                new FlexProp(this, opticalTester.DeviceId) {Description = Strings.IDS_Device_ID},
                new FlexProp(this, opticalTester.DeviceModel) {Description = Strings.IDS_Device_model},
                new FlexProp(this, opticalTester.DeviceSerialNumber) {Description = Strings.IDS_Device_SN},
                new FlexProp(this, opticalTester.CalibrationDate) {Description = Strings.IDS_Device_calibration_date}
            };
        }

        /// <summary>
        /// Wraps each API sweep table in its own view model, then raises notifications so IsPass
        /// reflects the loaded rows.
        /// </summary>
        private void InitFlexData(ApiOpticalTester opticalTester)
        {
            var sweepTables = new List<SweepTableViewModel>();
            foreach (var sweepTable in opticalTester.SweepTables)
            {
                sweepTables.Add(new SweepTableViewModel(sweepTable));
            }

            SweepTables = new ObservableCollection<SweepTableViewModel>(sweepTables);
            NotifyAll();
        }
    }
}
