/*
 * Drives a dialog that applies the events template of one SOR trace to the other checked traces,
 * optionally also to their opposite-end traces or with a PON splitter. The constructor finds the
 * template's other end through a bidirectional relation on its right side (template is A end) or
 * left side (B end); that side then decides which relations GetCheckedRelatedWithoutTemplateSource
 * walks for every checked trace. Next opens one of two interactive pages, each loading data inside
 * LoadDataHelper and installing a marker view model on SelectFromDocument. GetOtherEndInfo and
 * GetPonInfo later read those markers, so the matching Next path must have run first.
 */
using AutoMapper;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Models;
using FiberizerWeb.Shared.Infrastructure;
using FiberizerWeb.ViewModels.Files;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.InputModes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // Единственный диалог, который является интерактивным (после старта выполнения - интервенция пользователя).
    // Размышлял: сделать его состоящим из нескольких диалогов, первый мог бы завершаться и продолжая этот диалог инициировать второй.
    // После размышления принял решение не разделять.
    public class EventsTemplateDialogViewModel : ScreenDialogViewModel
    {
        /// <summary>
        /// Items of the PON direction list; PonFromOnt compares the selected item against
        /// OntOltString, so the two values must stay different.
        /// </summary>
        public static readonly string OntOltString = "ONT - OLT";
        public static readonly string OltOntString = "OLT - ONT";
        private readonly SorFileViewModel _templateSource;
        /// <summary>
        /// Kept as passed in; it may contain the template source itself, which the getters below
        /// remove.
        /// </summary>
        private readonly List<SorFileViewModel> _checkedSors;
        /// <summary>
        /// True when the template has a bidirectional relation on its right side, false when only
        /// on its left, null when neither; null turns off every other-end feature.
        /// </summary>
        private readonly bool? _templateIsAEnd;
        private readonly SorFileViewModel _otherEndSorFileVm;

        public EventsTemplateDialogViewModel(SorFileViewModel templateSource, List<SorFileViewModel> checkedSors)
        {
            if (templateSource == null || checkedSors == null || checkedSors.Count == 0)
            {
                throw new System.ArgumentException("events template");
            }
            _templateSource = templateSource;
            _checkedSors = checkedSors;

            // Deselecting the other end is allowed unless the template is the only checked trace,
            // e.g. checked [template] gives false, checked [template, B] gives true.
            CanDeselectOtherEnd = _checkedSors.Count != 1 || !(checkedSors[0].Id == templateSource.Id);
            CanOk = true;

            //
            // Определяем otherEnd
            //
            var templateSourceVm = _templateSource;
            // The right side is checked first, so a template with bidirectional relations on both
            // sides counts as the A end; SingleOrDefault throws if there are two on one side.
            var rightRel = templateSourceVm.RightRelations.SingleOrDefault(x =>
                x.Type.ToRelationType() == RelationType.Bidirectional);
            if (rightRel != null)
            {
                _otherEndSorFileVm = rightRel.RightFile as SorFileViewModel;
                _templateIsAEnd = true;
            }
            else
            {
                var leftRel = templateSourceVm.LeftRelations.SingleOrDefault(x =>
                    x.Type.ToRelationType() == RelationType.Bidirectional);
                if (leftRel != null)
                {
                    _otherEndSorFileVm = leftRel.LeftFile as SorFileViewModel;
                    _templateIsAEnd = false;
                }
            }

            // The other-end option starts on only when it can be proposed; otherwise it keeps its
            // default false.
            ProposeApplyTemplateToOtherEnd = CanProposeApplyTemplateToOtherEnd();
            if (ProposeApplyTemplateToOtherEnd)
            {
                ApplyTemplateToOtherEnd = true;
            }

            // OLT - ONT is the default, so PonFromOnt starts false and GetPonInfo reports ToOnt
            // true unless the user changes it.
            PonDirectionItems = new List<string>{OltOntString, OntOltString};
            SelectedPonDirectionItem = OltOntString;
        }

        public string TemplateSourceName
        {
            get { return _templateSource.Name; }
        }

        private bool _selectSpanBeginPageActivated;
        public bool SelectSpanBeginPageActivated
        {
            get { return _selectSpanBeginPageActivated; }
            set
            {
                if (value.Equals(_selectSpanBeginPageActivated)) return;
                _selectSpanBeginPageActivated = value;
                NotifyOfPropertyChange(() => SelectSpanBeginPageActivated);
                // ShowNextDialogButton and NextPageActivated are computed from this flag and have
                // no backing field, so their change is raised here.
                NotifyOfPropertyChange(() => ShowNextDialogButton);
                NotifyOfPropertyChange(() => NextPageActivated);
            }
        }

        private bool _selectSplitterPageActivated;
        public bool SelectSplitterPageActivated
        {
            get { return _selectSplitterPageActivated; }
            set
            {
                if (value.Equals(_selectSplitterPageActivated)) return;
                _selectSplitterPageActivated = value;
                NotifyOfPropertyChange(() => SelectSplitterPageActivated);
                NotifyOfPropertyChange(() => ShowNextDialogButton);
                NotifyOfPropertyChange(() => NextPageActivated);
            }
        }

        /// <summary>
        /// True once either interactive page has been opened.
        /// </summary>
        public bool NextPageActivated
        {
            get { return SelectSplitterPageActivated || SelectSpanBeginPageActivated; }
        }

        private bool _loadingData;
        public bool LoadingData
        {
            get { return _loadingData; }
            set
            {
                if (value.Equals(_loadingData)) return;
                _loadingData = value;
                NotifyOfPropertyChange(() => LoadingData);
            }
        }

        public string LoadingDataText
        {
            get
            {
                // The longer text matches the other-end path, which also analyzes the other-end
                // trace during loading.
                return ApplyTemplateToOtherEnd ? "IDS_Loading_and_analyzing".Translate() : "IDS_Loading".Translate();
            }
        }

        private bool _proposeApplyTemplateToOtherEnd;
        public bool ProposeApplyTemplateToOtherEnd
        {
            get { return _proposeApplyTemplateToOtherEnd; }
            set
            {
                if (value.Equals(_proposeApplyTemplateToOtherEnd)) return;
                _proposeApplyTemplateToOtherEnd = value;
                NotifyOfPropertyChange(() => ProposeApplyTemplateToOtherEnd);
            }
        }

        private bool _applyPon;

        public bool ApplyPon
        {
            get { return _applyPon; }
            set
            {
                if (value.Equals(_applyPon)) return;
                _applyPon = value;
                NotifyOfPropertyChange(() => ApplyPon);
                NotifyOfPropertyChange(() => ShowNextDialogButton);
                NotifyOfPropertyChange(() => ProposeApplyTemplateToOtherEnd);
                NotifyOfPropertyChange(() => NoteStr);
            }
        }

        public bool PonFromOnt
        {
            // Derived only from the selected string; it raises no notification of its own, which
            // is why the SelectedPonDirectionItem setter does.
            get { return SelectedPonDirectionItem == OntOltString;  }
        }

        public List<string> PonDirectionItems { get; set; }

        private string _selectedPonDirectionItem;
        public string SelectedPonDirectionItem
        {
            get { return _selectedPonDirectionItem; }
            set
            {
                if (value == _selectedPonDirectionItem)
                    return;
                _selectedPonDirectionItem = value;
                NotifyOfPropertyChange(() => SelectedPonDirectionItem);
                NotifyOfPropertyChange(() => PonFromOnt);
                NotifyOfPropertyChange(() => NoteStr);
            }
        }

        public string NoteStr
        {
            get
            {
                // Priority is other end, then PON direction, then the plain note; with both flags
                // true the invert note is shown.
                if (ApplyTemplateToOtherEnd)
                {
                    return "IDS_ApplyTemplateNoteInvert".Translate();
                }
                if (ApplyPon)
                {
                    return PonFromOnt ? "IDS_ApplyPonNoteFromOnt".Translate() : "IDS_ApplyPonNoteToOnt".Translate();
                }
                return "IDS_ApplyTemplateNote".Translate();
            }
        }

        private bool _applyTemplateToTheOtherEnd;
        public bool ApplyTemplateToOtherEnd
        {
            get { return _applyTemplateToTheOtherEnd; }
            set
            {
                if (value.Equals(_applyTemplateToTheOtherEnd)) return;
                _applyTemplateToTheOtherEnd = value;
                // Turning the other-end option on clears ApplyPon; the ApplyPon setter does not
                // clear this flag in return.
                if (value)
                {
                    ApplyPon = false;
                }
                NotifyOfPropertyChange(() => ApplyTemplateToOtherEnd);
                // AffectedTracesCount, ShowNextDialogButton, LoadingDataText and NoteStr all read
                // this flag.
                NotifyOfPropertyChange(() => AffectedTracesCount);
                NotifyOfPropertyChange(() => ShowNextDialogButton);
                NotifyOfPropertyChange(() => LoadingDataText);
                NotifyOfPropertyChange(() => NoteStr);
            }
        }

        public bool CanDeselectOtherEnd { get; set; }

        public int AffectedTracesCount
        {
            get
            {
                // E.g. checked [T, A, B], each with one bidirectional right relation to T', A',
                // B', and the other-end option on: 2 direct traces (T removed) plus 3 inverted
                // ones (T' kept, its Id differs from T) gives 5.
                var directTraces = GetDirectTraces();
                var invertTraces = GetInvertTraces();
                return directTraces.Count + (invertTraces == null ? 0 : invertTraces.Count);
            }
        }

        private bool _showNextDialogButton;

        public bool ShowNextDialogButton
        {
            get
            {
                // The Next button hides once a page is open and shows only while an option needing
                // an interactive step is selected.
                if (SelectSpanBeginPageActivated || SelectSplitterPageActivated)
                {
                    return false;
                }
                return ApplyTemplateToOtherEnd || ApplyPon;
            }
        }

        public List<SorFileViewModel> GetDirectTraces()
        {
            return GetCheckedWithoutTemplateSource();
        }

        // Трассы, которые получат обратную привязку событий
        public List<SorFileViewModel> GetInvertTraces()
        {
            return ApplyTemplateToOtherEnd ? GetCheckedRelatedWithoutTemplateSource() : null;
        }

        public async Task Next()
        {
            // The other-end path wins when both options are on; with neither, Next does nothing.
            if (ApplyTemplateToOtherEnd)
            {
                await NextToSelectSpanBeginPage();
            }
            else if (ApplyPon)
            {
                await NextToPon();
            }


        }

        public async Task NextToPon()
        {
            await LoadDataHelper(async () =>
            {
                // The page flag is set inside the loading scope so the view switches while
                // LoadingData is still true; data is loaded only if absent.
                SelectSplitterPageActivated = true;
                if (_templateSource.Data == null)
                {
                    await _templateSource.LoadData(false);    
                }
            });

            // The splitter is picked on the template trace itself.
            LoadSelectFromDocument(_templateSource);
            var markerVm = new SelectSplitterMarkerViewModel();
            markerVm.Document = SelectFromDocument;
            //в начало спана указывать не удобно
            SelectFromDocument.ActiveMarkersVm = markerVm;
            // The events table starts on the event after the span begin when one exists, otherwise
            // on the span begin.
            var eventIdx = _templateSource.KeyEventsProvider.Span.HasEvent(_templateSource.KeyEventsProvider.Span.BeginIndex + 1)
                ? _templateSource.KeyEventsProvider.Span.BeginIndex + 1
                : _templateSource.KeyEventsProvider.Span.BeginIndex;
            SelectFromDocument.EventsTable.CurrentEvent = eventIdx;
        }

        public async Task NextToSelectSpanBeginPage()
        {
            await LoadDataHelper(async () =>
            {
                SelectSpanBeginPageActivated = true;
                // The other-end trace is loaded with analysis because its key events are read
                // later in GetOtherEndInfo.
                await _otherEndSorFileVm.LoadAnalyzed();
                if (_templateSource.Data == null)
                {
                    await _templateSource.LoadData(false);
                }
            });
            // инициализация интерактивного
            LoadSelectFromDocument(_otherEndSorFileVm);
            var markerVm = new SpanMarkersViewModel(_templateSource.Data.Span.GetDistance());
            markerVm.Document = SelectFromDocument;
            SelectFromDocument.ActiveMarkersVm = markerVm;
            SelectFromDocument.EventsTable.CurrentEvent = 0;
        }

        private async Task LoadDataHelper(System.Func<Task> load)
        {
            // OK is blocked during loading; the finally block restores both flags even if loading
            // throws, and the exception then reaches the Next method, skipping its document setup.
            LoadingData = true;
            CanOk = false;
            try
            {
                await load();
            }
            finally
            {
                LoadingData = false;
                CanOk = true;
            }
        }

        private void LoadSelectFromDocument(SorFileViewModel sorVm)
        {
            // Resets the user offset on the shared trace data before the document is built from
            // it.
            sorVm.Data.UserOffset = (Owt)0.0;
            SelectFromDocument = SingleTraceDocumentViewModel.Create(sorVm, true);
        }

        private DocumentViewModel _selectFromDocument;
        public DocumentViewModel SelectFromDocument
        {
            get { return _selectFromDocument; }
            set
            {
                if (Equals(value, _selectFromDocument)) return;
                _selectFromDocument = value;
                NotifyOfPropertyChange(() => SelectFromDocument);
            }
        }

        public OtherEndInfo GetOtherEndInfo()
        {
            // Null tells the caller no inverted application was chosen.
            if (!ApplyTemplateToOtherEnd)
            {
                return null;
            }

            var beginSor = _otherEndSorFileVm.Data.KeyEvents.FirstOrDefault();
            var endSor = _otherEndSorFileVm.Data.KeyEvents.LastOrDefault();

            // Reads the M1 marker of the SpanMarkersViewModel installed by
            // NextToSelectSpanBeginPage.
            var offset = (SelectFromDocument.ActiveMarkersVm as SpanMarkersViewModel).M1Len.Value;
            // Maps OTDR-space marker positions of the first and last key events into distances.
            var owtToDist = _otherEndSorFileVm.Data.GetTransform(Space.Otdr, Space.Distance);
            var otherEndInfo = new OtherEndInfo();
            {
                otherEndInfo.SpanBeginOffsetDistance = offset;
            }
            // With no key events both marker arrays keep the OtherEndInfo defaults.
            if (beginSor != null)
            {
                otherEndInfo.BefingFiberDistances =
                    beginSor.GetMarkers().Select(x => owtToDist.TransformX(x.Value)).ToArray();
            }
            if (endSor != null)
            {
                otherEndInfo.EndOfFiberDistances =
                    endSor.GetMarkers().Select(x => owtToDist.TransformX(x.Value)).ToArray();
            }
            return otherEndInfo;
        }

        public PonInfo GetPonInfo()
        {
            if (!ApplyPon)
            {
                return null;
            }
            // The direct cast expects the SelectSplitterMarkerViewModel installed by NextToPon.
            var splitterIndex = ((SelectSplitterMarkerViewModel)(SelectFromDocument.ActiveMarkersVm)).SplitterIndex;
            return new PonInfo
            {
                SplitterIndex = splitterIndex,
                ToOnt = !PonFromOnt
            };
        }

        private List<SorFileViewModel> GetCheckedWithoutTemplateSource()
        {
            // Works on a copy so the field is not changed; only the first entry with the
            // template's Id is removed, and with no match the list is returned unchanged.
            var ret = _checkedSors.ToList() ;
            ret.Remove(_checkedSors.FirstOrDefault(x => x.Id == _templateSource.Id));
            return ret;
        }

        private List<SorFileViewModel> GetCheckedRelatedWithoutTemplateSource()
        {
            // Null, not an empty list, so AffectedTracesCount and callers of GetInvertTraces must
            // handle it.
            if (_templateIsAEnd == null)
            {
                return null;
            }

            // Collects the opposite file of every bidirectional relation, on the side chosen by
            // _templateIsAEnd, for every checked trace; duplicates are not merged.
            var ret = new List<SorFileViewModel>();
            if (_templateIsAEnd.Value)
            {
                foreach (var checkedSor in _checkedSors)
                {
                    foreach (var rightRelation in checkedSor.RightRelations)
                    {
                        if (rightRelation.Type.ToRelationType() == RelationType.Bidirectional)
                        {
                            ret.Add(rightRelation.RightFile as SorFileViewModel);
                        }
                    }
                }
            }
            else
            {
                foreach (var checkedSor in _checkedSors)
                {
                    foreach (var leftRelation in checkedSor.LeftRelations)
                    {
                        if (leftRelation.Type.ToRelationType() == RelationType.Bidirectional)
                        {
                            ret.Add(leftRelation.LeftFile as SorFileViewModel);
                        }
                    }
                }
            }
            // Removes at most one entry whose Id equals the template's.
            ret.Remove(ret.FirstOrDefault(x => x.Id == _templateSource.Id));
            return ret;
        }
    
        private bool CanProposeApplyTemplateToOtherEnd()
        {
            // The proposal needs a known side and at least one related trace besides the template.
            if (_templateIsAEnd == null) return false;
            if ((GetCheckedRelatedWithoutTemplateSource()?.Count ?? 0) == 0) return false;

            if (_templateIsAEnd.Value)
            {
                // Every checked trace must also have exactly one bidirectional relation on that
                // same side; SingleOrDefault throws if a trace has more than one.
                return _checkedSors.All(x =>
                               x.RightRelations.SingleOrDefault(y => y.Type.ToRelationType() == RelationType.Bidirectional) != null);
            }
            return _checkedSors.All(x =>
                   x.LeftRelations.SingleOrDefault(y => y.Type.ToRelationType() == RelationType.Bidirectional) != null);
        }
    }
}
