/*
 * Builds an editable view of a link map. The API nodes become a list of connectors, fibers and
 * merged connectors, which is pruned, numbered, validated and labelled for span selection before
 * it is published as VScoutElements. Span choices live in Span2. While editing, a span-change
 * message sends the choice to the data store, and everything is rebuilt from the returned map
 * while Span2 is kept. Each build ends by flagging elements outside the span and shifting
 * positions so that the span begin sits at zero.
 */
using AutoMapper;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.Shared.DocumentManagement.Documents;
using FiberizerWeb.ViewModels.VScout;
using InventoryProj.Common.PCL.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public class LinkMapViewModel2 : LinkMapViewModelBase,
        IHandle<VScoutIsDirtyMessage>,
        IHandleWithTask<VScoutUpdateSpanMessage>
    {
        /// <summary>
        /// The map this view was last built from. It is the base for JSON copies and for
        /// span-change requests, and it is replaced on every rebuild.
        /// </summary>
        private ApiLinkMap _sourceApiLinkMap;
        private IVScoutElement _selectedVScoutElement;
        private bool _isValid;
        private ObservableCollection<SpanTotalItem> _spanTotals;
        private List<ApiLinkMapOpmMeasurementEntry> _opmResult;
        private List<ApiLinkMapEventThresholds.Threshold> _linkCharacterizationProfile;
        private LinkMapSpanViewModel _span2;

        public IVScoutElement SelectedVScoutElement
        {
            get { return _selectedVScoutElement; }
            set
            {
                if (_selectedVScoutElement == value) return;
                _selectedVScoutElement = value;
                NotifyOfPropertyChange(nameof(SelectedVScoutElement));
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid == value) return;
                _isValid = value;
                NotifyOfPropertyChange(nameof(IsValid));
            }
        }

        public ObservableCollection<SpanTotalItem> SpanTotals
        {
            get { return _spanTotals; }
            set
            {
                if (_spanTotals == value) return;
                _spanTotals = value;
                NotifyOfPropertyChange(nameof(SpanTotals));
            }
        }

        public List<ApiLinkMapOpmMeasurementEntry> OpmResult
        {
            get { return _opmResult; }
            set
            {
                if (_opmResult == value) return;
                _opmResult = value;
                NotifyOfPropertyChange(nameof(OpmResult));
            }
        }

        public List<ApiLinkMapEventThresholds.Threshold> LinkCharacterizationProfile
        {
            get { return _linkCharacterizationProfile; }
            set
            {
                if (_linkCharacterizationProfile == value) return;
                _linkCharacterizationProfile = value;
                NotifyOfPropertyChange(nameof(LinkCharacterizationProfile));
            }
        }

        public LinkMapSpanViewModel Span2
        {
            get { return _span2; }
            set
            {
                if (_span2 == value) return;
                _span2 = value;
                NotifyOfPropertyChange(nameof(Span2));
            }
        }

        public LinkMapViewModel2(IFileEditor fileEditor, ApiLinkMap apiLinkMap)
            : base(fileEditor)
        {
            Init(apiLinkMap);
        }

        /// <summary>
        /// Order matters here. SetSpan2 writes the Index2 and IndexReversed2 labels, and
        /// VScoutElements must be assigned, before the two update passes compare those labels with
        /// Span2. When setSpan2 is false, the existing Span2 and its selections are compared
        /// against the freshly rebuilt labels.
        /// </summary>
        private void Init(ApiLinkMap apiLinkMap, bool setSpan2 = true)
        {
            _sourceApiLinkMap = apiLinkMap;
            var vScoutElements = FromApiLinkMapNodes.Convert(apiLinkMap.Nodes);
            RemoveFibersBeforeMergedConnectors(vScoutElements);
            SetIndexAndSpanProperty(vScoutElements, LinkMapViewModel.GetLinkMapSpan(apiLinkMap));
            SetIsValidProperty(vScoutElements);
            SetSpanTotals(apiLinkMap);
            SetOpmResult(apiLinkMap);
            SetLinkCharacterizationProfile(apiLinkMap);
            SetSpan2(apiLinkMap.SpanParameters, vScoutElements, setSpan2);
            VScoutElements = new ObservableCollection<IVScoutElement>(vScoutElements);
            UpdateForEachItemOutOfSpan2Property();
            UpdateForEachItemPositionProperty();
        }

        /// <summary>
        /// A JSON round trip gives a deep copy, so callers can change the result without touching
        /// _sourceApiLinkMap.
        /// </summary>
        internal ApiLinkMap GetCopyOfApiLinkMap()
        {
            return JsonConverterHelper.Deserialize<ApiLinkMap>(
                JsonConverterHelper.Serialize(_sourceApiLinkMap));
        }

        public override ApiLinkMap ToApiLinkMap()
        {
            return ToApiLinkMapConverter.Convert(this);
        }

        public void Handle(VScoutIsDirtyMessage message)
        {
            IsDirty = true;
        }

        protected override void OnIsEditingChange()
        {
            base.OnIsEditingChange();
            // The Handle methods receive messages only while editing, because leaving edit mode
            // unsubscribes this instance.
            if (IsEditing) IoC.Get<IEventAggregator>().Subscribe(this);
            else IoC.Get<IEventAggregator>().Unsubscribe(this);
        }

        /// <summary>
        /// Visits every second position from the end, stopping above index 0, and drops the element
        /// just before each merged connector found there. Walking downward means a removal never
        /// shifts a position that is still to be visited.
        /// </summary>
        private static void RemoveFibersBeforeMergedConnectors(List<IVScoutElement> vScoutElements)
        {
            for (var i = vScoutElements.Count - 1; i > 0; i -= 2)
            {
                if (vScoutElements[i] is VScoutMergedConnectorViewModel) vScoutElements.RemoveAt(i - 1);
            }
        }

        private static void SetIndexAndSpanProperty(List<IVScoutElement> vScoutElements, LinkMapSpan span)
        {
            // Starting at -1 makes the first connector 0. A connector, fiber, connector, fiber
            // sequence gives 0, 0, 1, 1, and anything before the first connector gets -1.
            var connectorIndex = -1;
            foreach (var item in vScoutElements)
            {
                item.Span = span;
                item.Index = item is VScoutConnectorViewModel ? ++connectorIndex : connectorIndex; //number Fibers after the proper Connector
            }
        }

        /// <summary>
        /// The overall flag starts true, so an empty list is valid. Element types not matched below
        /// leave it unchanged.
        /// </summary>
        private void SetIsValidProperty(List<IVScoutElement> vScoutElements)
        {
            IsValid = true;
            for (var i = 0; i < vScoutElements.Count; i++)
            {
                var item = vScoutElements[i];
                var fiber = item as VScoutFiberViewModel;
                if (fiber != null)
                {
                    // Because &= does not short-circuit, every element still gets its own IsValid
                    // after the overall flag turns false. A fiber with no parameters passes, since
                    // All is true on an empty sequence.
                    IsValid &= fiber.IsValid = fiber.FiberParameters.All(e => GetFiberIsValid(e.ThresholdsCheckResult));
                    continue;
                }
                var connector = item as VScoutConnectorViewModel;
                if (connector != null)
                {
                    IsValid &= connector.IsValid = connector.Events.All(e => GetConnectorIsValid(e.ThresholdsCheckResult));
                    continue;
                }
                var mergedConnector = item as VScoutMergedConnectorViewModel;
                if (mergedConnector != null)
                {
                    IsValid &= mergedConnector.IsValid = GetConnectorIsValid(mergedConnector.ThresholdsCheckResult);
                    continue;
                }
            }
        }

        /// <summary>
        /// A missing check result counts as passing. Otherwise both reflectance and loss must pass.
        /// </summary>
        private static bool GetConnectorIsValid(ApiLinkMapThresholdsCheckResult thresholdsCheckResult)
        {
            if (thresholdsCheckResult == null) return true;
            return thresholdsCheckResult.Reflectance && thresholdsCheckResult.Loss;
        }

        /// <summary>
        /// A missing check result counts as passing. Otherwise attenuation alone decides.
        /// </summary>
        private static bool GetFiberIsValid(ApiLinkMapThresholdsCheckResult thresholdsCheckResult)
        {
            return thresholdsCheckResult?.Attenuation ?? true;
        }

        private void SetSpanTotals(ApiLinkMap apiLinkMap)
        {
            // Inner join on wavelength. A wavelength on only one side is dropped, a repeated
            // wavelength yields one row per matching pair, and a null list on either side gives an
            // empty table.
            if (apiLinkMap.SpanTotals != null && apiLinkMap.TotalThresholdsCheckResult != null)
            {
                var r = from x in apiLinkMap.SpanTotals join y in apiLinkMap.TotalThresholdsCheckResult on x.Wavelength equals y.Wavelength
                        select new SpanTotalItem { Wavelength = x.Wavelength, Length = x.Length, IsValidLength = y.Length, Orl = x.Orl, IsValidOrl = y.Orl, Loss = x.Loss, IsValidLoss = y.Loss };
                SpanTotals = new ObservableCollection<SpanTotalItem>(r);
            }
            else SpanTotals = new ObservableCollection<SpanTotalItem>();
        }

        /// <summary>
        /// Left null when any link in the chain is null.
        /// </summary>
        private void SetOpmResult(ApiLinkMap apiLinkMap)
        {
            OpmResult = apiLinkMap?.OpmMeasurement?.Entries;
        }

        private void SetLinkCharacterizationProfile(ApiLinkMap apiLinkMap)
        {
            LinkCharacterizationProfile = apiLinkMap?.Thresholds?.EventThresholds?.Thresholds;
        }

        /// <summary>
        /// Non-fiber elements get an Index2 of group-sub. Each group begins at a step of j and
        /// takes the merged connectors that follow; a leading connector gets sub 0 and the merged
        /// ones get 1, 2 and so on. For example, connector, merged, merged, connector gives 0-0,
        /// 0-1, 0-2, 1-0.
        /// </summary>
        private void SetSpan2(ApiLinkMapSpanParameters spanParameters, List<IVScoutElement> vScoutElements, bool setSpan2)
        {
            var vScoutElementsArray = vScoutElements.Where(x => !(x is VScoutFiberViewModel)).ToArray();
            var spanBeginIndices = new List<string>(vScoutElementsArray.Length);
            var i = 0;
            for (var j = 0; j < vScoutElementsArray.Length;)
            {
                var connector = vScoutElementsArray[j] as VScoutConnectorViewModel;
                if (connector != null) spanBeginIndices.Add(connector.Index2 = string.Format("{0}-{1}", i, 0));
                var m = 1;
                for (; j + m < vScoutElementsArray.Length && vScoutElementsArray[j + m] is VScoutMergedConnectorViewModel; m++)
                {
                    spanBeginIndices.Add(((VScoutMergedConnectorViewModel)vScoutElementsArray[j + m]).Index2 = string.Format("{0}-{1}", i, m));
                }
                i++;
                j += m;
            }
            i--; //Last Connector index value
            // Reverse labels count groups from the end. With a last group of 1, the example
            // becomes 1-0, 1-1, 1-2, 0-0. These labels are recomputed on every Init, even when
            // Span2 is kept.
            var spanEndReverseIndices = new List<Tuple<int, int>>(spanBeginIndices.Count);
            foreach (var node in vScoutElementsArray)
            {
                var vScoutConnector = node as IVScoutConnector;
                if (vScoutConnector == null) continue;
                var split = vScoutConnector.Index2.Split('-');
                var tuple = new Tuple<int, int>(i - int.Parse(split[0]), int.Parse(split[1]));
                spanEndReverseIndices.Add(tuple);
                vScoutConnector.IndexReversed2 = string.Format("{0}-{1}", tuple.Item1, tuple.Item2);
            }
            //Info: The rest does only for initialization purpose
            if (!setSpan2) return;
            // Missing span parameters default to 0-0 and false. The end choices are sorted by
            // group, then sub, so the example lists 0-0, 1-0, 1-1, 1-2.
            Span2 = new LinkMapSpanViewModel
            {
                SpanBeginIndex = string.Format("{0}-{1}", spanParameters?.BeginIndex ?? 0, spanParameters?.BeginSubIndex ?? 0),
                SpanBeginIndices = spanBeginIndices,
                SpanBeginCompensatedLoss = spanParameters?.BeginCompensatedLoss ?? 0,
                SpanBeginIncludeEventLoss = spanParameters?.BeginIncludesEventLoss ?? false,

                SpanEndReverseIndex = string.Format("{0}-{1}", spanParameters?.EndIndex ?? 0, spanParameters?.EndSubIndex ?? 0),
                SpanEndReverseIndices = spanEndReverseIndices.OrderBy(x => x).Select(x => string.Format("{0}-{1}", x.Item1, x.Item2)).ToList(),
                SpanEndIncludeEventLoss = spanParameters?.EndIncludesEventLoss ?? false
            }.Init();
        }

        /// <summary>
        /// Only the field named by message.Status is filled in; the rest keep their defaults. Init
        /// then rebuilds from the returned map without replacing Span2.
        /// </summary>
        public async Task Handle(VScoutUpdateSpanMessage message)
        {
            var changedSpan = new ChangedLinkMapSpanParameters();
            switch (message.Status)
            {
                case VScoutUpdateSpanMessage.UpdateSpanStatus.BeginIndex:
                    // Sends the chosen label's position in the list, not its group number. With
                    // 0-0, 0-1, 0-2, 1-0, choosing 1-0 sends 3, and a label that is not in the
                    // list sends -1.
                    changedSpan.BeginIndex = Span2.SpanBeginIndices.IndexOf(Span2.SpanBeginIndex);
                    break;
                case VScoutUpdateSpanMessage.UpdateSpanStatus.BeginIncludesEventLoss:
                    changedSpan.BeginIncludesEventLoss = Span2.SpanBeginIncludeEventLoss;
                    break;

                case VScoutUpdateSpanMessage.UpdateSpanStatus.EndIndex:
                    // Position 0 sends -1 and position 3 sends -4. A label that is not in the list
                    // gives IndexOf -1, so it sends 0.
                    changedSpan.EndIndex = -Span2.SpanEndReverseIndices.IndexOf(Span2.SpanEndReverseIndex) - 1; //Info: this is needed so the End index in [-1; -inf]
                    break;
                case VScoutUpdateSpanMessage.UpdateSpanStatus.EndIncludesEventLoss:
                    changedSpan.EndIncludesEventLoss = Span2.SpanEndIncludeEventLoss;
                    break;
            }
            var apiLinkMap = await IoC.Get<DataStore>().Current.ChangeLinkMapSpan(_sourceApiLinkMap, changedSpan);
            Init(apiLinkMap, false);
        }

        /// <summary>
        /// All flags are cleared first. The front walk marks everything before the connector whose
        /// Index2 equals the begin choice as out of span, and also sets OutOfSpanWithEventLoss on
        /// each connector it passes. The begin connector itself is out of span only when its event
        /// loss is excluded. The back walk does the same with IndexReversed2 and the end choice. If
        /// no connector matches, a walk marks every element out of span.
        /// </summary>
        private void UpdateForEachItemOutOfSpan2Property()
        {
            foreach (var item in VScoutElements)
            {
                item.OutOfSpan2 = false;
                var connector = item as IVScoutConnector;
                if (connector != null) connector.OutOfSpanWithEventLoss = false;
            }
            var beginIndex = Span2.SpanBeginIndex;
            foreach (var item in VScoutElements)
            {
                var connector = item as IVScoutConnector;
                if (connector != null)
                {
                    if (connector.Index2 == beginIndex)
                    {
                        if (Span2.SpanBeginIncludeEventLoss)
                            break;
                        item.OutOfSpan2 = true;
                        break;
                    }
                    connector.OutOfSpanWithEventLoss = true;
                }
                item.OutOfSpan2 = true;
            }
            var endIndex = Span2.SpanEndReverseIndex;
            for (var i = VScoutElements.Count - 1; i >= 0; i--)
            {
                var connector = VScoutElements[i] as IVScoutConnector;
                if (connector != null)
                {
                    if (connector.IndexReversed2 == endIndex)
                    {
                        if (Span2.SpanEndIncludeEventLoss)
                            break;
                        VScoutElements[i].OutOfSpan2 = true;
                        return;
                    }
                    connector.OutOfSpanWithEventLoss = true;
                }
                VScoutElements[i].OutOfSpan2 = true;
            }
        }

        /// <summary>
        /// The begin connector's DistanceKm is read once and subtracted from every connector
        /// distance and every event and merged-event position. A begin at 2.5 km turns a connector
        /// at 4.0 km into 1.5 and itself into 0. Fibers are not shifted. With no matching connector
        /// the offset is 0, and SingleOrDefault throws if two connectors share the label.
        /// </summary>
        private void UpdateForEachItemPositionProperty()
        {
            var connectors = VScoutElements.OfType<IVScoutConnector>().ToArray();
            var beginIndex = Span2.SpanBeginIndex;
            var beginPosition = connectors.SingleOrDefault(c => c.Index2 == beginIndex)?.DistanceKm ?? 0;
            foreach (var item in connectors)
            {
                item.DistanceKm -= beginPosition;
                var connector = item as VScoutConnectorViewModel;
                if (connector == null) continue;
                foreach (var e in connector.Events)
                {
                    e.Position -= beginPosition;
                    foreach (var mergedEvent in e.Merged)
                    {
                        mergedEvent.Position -= beginPosition;
                    }
                }
            }
        }
    }
}
