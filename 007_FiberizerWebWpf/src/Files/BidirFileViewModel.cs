/*
 * Builds and persists a bidirectional trace document from two SOR traces, one A-to-B and one
 * B-to-A. The full constructor puts both traces' data into a BidirData, runs BidirAnalysis over it
 * for averaged key events, and records a relation to each source trace. LoadMeta instead parses
 * stored XML, finds the two sources through their relation types, loads them and puts their data
 * back into the parsed Meta. The XML last loaded or saved is kept in _source, which
 * ReloadFromSource and Discard parse again to revert edits, and which Save replaces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.Models;
using Brasazo.SorExaminer.ChartViewModelFactory;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.ViewModels.Files
{
    public class BidirFileViewModel : SorAwareFileViewModel
    {
        public BidirFileViewModel()
        {
            
        }

        /// <summary>
        /// Builds a new document straight from two loaded traces; the order of arguments decides
        /// which one is stored and related as A-to-B.
        /// </summary>
        public BidirFileViewModel(string name, SorFileViewModel abTrace, SorFileViewModel baTrace)
        {
            Name = name;

            // Each side's refraction index and user offset are copied into its Redefined part,
            // with the offset divided by 1000.
            var meta = new BidirData
            {
                EventsMatchingThreshold = (Len) abTrace.Data.GetEventsMatchingThresholdInKm(),
                First = abTrace.Data,
                RedefinedFirst = new RedefinedSorData
                {
                    RefractionIndex = abTrace.Data.RefractionIndex,
                    UserOffsetDistance = abTrace.Data.UserOffsetDistance / 1000
                },
                Second = baTrace.Data,
                RedefinedSecond = new RedefinedSorData
                {
	                RefractionIndex = baTrace.Data.RefractionIndex,
		            UserOffsetDistance = baTrace.Data.UserOffsetDistance / 1000
	            }
            };
            
            // Runs only after meta is fully filled in, because BidirAnalysis is constructed from
            // that same object.
            meta.KeyEvents = new BidirAnalysis(meta).GetAveragedEvents();

            Meta = meta;
            First = abTrace;
            Second = baTrace;
            // These relations are what GetBidirSource and LoadMeta later search by type to find
            // the source traces.
            RightRelations = new List<RelationModel>
            {
                new RelationModel { LeftFile = this, RightFile = First, Type = (int)RelationType.BidirSourceAB},
                new RelationModel { LeftFile = this, RightFile = Second, Type = (int)RelationType.BidirSourceBA}
            };
        }

        public SorFileViewModel First { get; private set; }
        public SorFileViewModel Second { get; private set; }

        public override string Extension => ".bidir";
        public override bool CanEdit => true;

        public override IEnumerable<SorFileViewModel> GetRelatedSor()
        {
            return GetBidirSource();
        }

        private IEnumerable<SorFileViewModel> GetBidirSource()
        {
            // Keeps relations whose type counts as a bidir source, and drops any right file that
            // is not a SorFileViewModel.
            return RightRelations.Where(x => RelationTypeEx.IsBidirSource(x.Type.ToRelationType())).
                Select(related => related.RightFile).OfType<SorFileViewModel>();
        }

        public BidirData Meta { get; private set; }

        public async Task LoadMeta(bool filter)
        {
            var bytes = await GetDataAsync();
            var xml = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            // Meta is replaced before the sources are checked, so a missing source still leaves
            // the newly parsed Meta in place.
            Meta = XmlSerializationContextForBidir.FromXml(xml);
            
            var first = RightRelations.Where(r => r.Type.ToRelationType() == RelationType.BidirSourceAB).
                Select(r => r.RightFile).OfType<SorFileViewModel>().FirstOrDefault();
                
            var second = RightRelations.Where(r => r.Type.ToRelationType() == RelationType.BidirSourceBA).
                Select(r => r.RightFile).OfType<SorFileViewModel>().FirstOrDefault();

            // Both sources must be related; otherwise the exception is thrown before either trace
            // is loaded.
            if (first == null || second == null) throw new FiberizerLocException(FiberizerLocError.SourceFileNotFound, null);
                
            //Загружаем первый + второй
            await first.LoadData(filter);
            await second.LoadData(filter);

            //Перегружаем, потому что XmlSerializationContextForBidir их зачем-то пересоздает
            First = first;
            Second = second;
            Meta.First = First.Data;
            Meta.Second = Second.Data;

            // Set only at the end, so an exception earlier in the method leaves the previous saved
            // XML untouched.
            _source = xml;
        }

        private string _source;

        /// <summary>
        /// Key events are read from the A-to-B trace data, and the value is null while Meta is
        /// null.
        /// </summary>
        public override IKeyEventsProvider KeyEventsProvider => Meta?.First;

        public override void ReloadFromSource()
        {
            // Parsing the saved XML again drops every unsaved change to Meta, while the currently
            // loaded trace data is put back on both sides.
            var bidir = XmlSerializationContextForBidir.FromXml(_source);
            bidir.First = First.Data;
            bidir.Second = Second.Data;
            Meta = bidir;
            NotifyOfPropertyChange(() => Meta);
        }

        /// <summary>
        /// Recalculates the averaged events from the current Meta and flags each one as added
        /// before it replaces the key event list.
        /// </summary>
        public void ReAnalyse()
        {
            var analysis = new BidirAnalysis(Meta);
            var events = analysis.GetAveragedEvents();
            foreach (var e in events)
            {
                e.IsAdded = true;
            }
            Meta.KeyEvents = events;
        }
        
        public override void Discard()
        {
            ReloadFromSource();
            // Reverts the document view as well as Meta before the dirty flag is cleared.
            IoC.Get<FilesPanelViewModel>().DocumentViewModel.Discard();
            IsDirty = false;
        }

        public override async Task Save()
        {
            // Clears the added and modified flags on every key event before serializing, so the
            // next edits are tracked starting from the saved state.
            foreach (var e in KeyEventsProvider.KeyEvents)
            {
                e.IsAdded = false;
                e.IsModified = false;
            }
            
            var bidirXml = XmlSerializationContextForBidir.ToXml(Meta);
            var data = Encoding.UTF8.GetBytes(bidirXml);
            await DataStore.Current.UpdateFileBody(Id, data);
            
            // Updated only after the upload completes, so a later Discard goes back to what was
            // just saved.
            _source = bidirXml;
            IsDirty = false;
        }
        
        
        /// <summary>
        /// The document counts as foreign as soon as either source trace is foreign.
        /// </summary>
        public override bool GetIsForeign() => GetBidirSource().Any(x => x.IsForeign);
        
        /// <summary>
        /// Passes the filter change to both traces one after the other, and Meta is not rebuilt
        /// here.
        /// </summary>
        public override async Task ChangeFilter(bool filter)
        {
            await First.ChangeFilter(filter);
            await Second.ChangeFilter(filter);
        }

    }
}
