using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using FiberizerApi.Shared.Models;
using FiberizerShared.Abstract;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.ViewModels.Files
{
    // A file made of SOR traces (a SOR, a bidirectional pair): whether they come from another project, shown filtered or not.
    public abstract class SorAwareFileViewModel : FileViewModel
    {
        // Whether the traces are shown filtered (null until chosen for this file).
        public virtual bool? EnableFilter { get; set; }

        /// <summary>
        /// E.g. Extension ".abc" gives ".abc Files (.abc)|*.abc|All Files (*.*)|*.*".
        /// </summary>
        public override string Filter => $"{Extension} Files ({Extension})|*{Extension}|All Files (*.*)|*.*";

        /// <summary>
        /// A file whose filter was never chosen (null) counts as unfiltered.
        /// </summary>
        public bool GetFilterCurrentState() => EnableFilter == true;

        public abstract bool GetIsForeign();

        public abstract Task ChangeFilter(bool filter);
    }

    // A SOR file: its trace model, loaded from the data store as measured, filtered or analysed.
    public class SorFileViewModel : SorAwareFileViewModel, ISorTraceSettings
    {
        private SorData _data;

        public Guid? CableId { get; set; }

        public Guid? LocationId { get; set; }

        public string NominalWaveLength { get; set; }

        // The trace belongs to another project (its body is read-only here).
        public bool IsForeign { get; set; }

        public ApiGpsLocation GpsLocation { get; set; }

        public SorData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }

        public override IKeyEventsProvider KeyEventsProvider => Data;

        /// <summary>
        /// Null when no colour is stored; Black is used only if a stored value can't be read as a
        /// colour.
        /// </summary>
        public Color? TraceColor => Properties.GetProperty("TraceColor") == null ? (Color?)null : Properties.GetProperty("TraceColor", Colors.Black);

        public double VerticalOffset
        {
            get { return Properties.GetProperty("VerticalOffset", 0d); }
            set { Properties.SetProperty("VerticalOffset", value); }
        }

        public override string Filter => "Telcordia SOR Files (.sor)|*.sor|All Files (*.*)|*.*";

        public override string Extension => ".sor";

        public override bool GetIsForeign() => IsForeign;

        // The body the trace was last loaded from (Discard goes back to it).
        private byte[] _source;

        /// <summary>
        /// Replaces _source as well as Data, so Discard returns to this body.
        /// </summary>
        public async Task LoadData(bool filter)
        {
            SetSource(await DataStore.Current.GetSorFileBody(Id, filter));
        }

        // The trace as it is stored, or filtered when the file is shown filtered.
        public override Task LoadData()
        {
            return LoadData(GetFilterCurrentState());
        }

        // The trace analysed anew with the thresholds it carries.
        public Task LoadAnalyzed()
        {
            return Analyze(AnalyzeSettings.FromSor);
        }

        // The trace analysed anew (events found again) with these thresholds: an edit to save.
        public async Task Analyze(AnalyzeSettings settings)
        {
            // Leaves _source alone: Discard drops the analysis and returns to the last loaded or
            // saved body.
            Data = SorPersist.Load(await DataStore.Current.GetAnalyzedFileBody(Id, settings));
            IsDirty = true;
        }

        private void SetSource(byte[] body)
        {
            _source = body;
            Data = SorPersist.Load(body);
        }

        public override async Task ChangeFilter(bool filter)
        {
            // Stored before loading so later parameterless LoadData calls keep the same filter
            // state.
            EnableFilter = filter;
            await LoadData(filter);
        }

        public override void ReloadFromSource()
        {
            // With nothing loaded yet, Data stays as it is.
            if (_source != null)
                Data = SorPersist.Load(_source);
        }

        public override void Discard()
        {
            ReloadFromSource();
            IsDirty = false;
        }

        public override async Task Save()
        {
            // No trace loaded: nothing is written and IsDirty keeps its value.
            if (Data == null)
                return;
            using (var stream = new MemoryStream())
            {
                Data.Save(stream);
                // _source is replaced before the upload, so if the upload throws, Discard reverts
                // to this new body and IsDirty stays true.
                _source = stream.ToArray();
            }
            await DataStore.Current.UpdateFileBody(Id, _source);
            // The cache is updated only after the store accepted the body.
            DataStore.Current.UpdateBodyCache(Id, _source);
            IsDirty = false;
        }

        public async Task GenerateOxScheme()
        {
            await ShellViewModel.GenerateOxScheme(this);
        }
    }
}
