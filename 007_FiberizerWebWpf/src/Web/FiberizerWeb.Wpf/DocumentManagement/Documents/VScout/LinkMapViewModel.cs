/*
 * Backs an editable fiber link map whose element list alternates connectors and fibers, plus a
 * per-wavelength parameter list. The constructor converts the API nodes, derives the span, then
 * validates and computes totals and the span summary. Entering edit mode subscribes to the event
 * aggregator and sends parameter edits and recalculation requests through a 500 ms throttled
 * subject, so validation, totals and summary rerun once after a burst of changes. The message
 * handlers keep each fiber's length equal to the distance between its neighbouring connectors when
 * connectors move or merged events change. The total optical return loss is derived from event
 * losses, reflectances and the backscattering coefficient.
 */
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.VScout;
using FiberizerWeb.Shared.DocumentManagement.Documents;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    /// <summary>
    /// Element indexing throughout assumes connectors at even positions and fibers at odd
    /// positions, with any merged-event connectors directly after their owning connector, each
    /// preceded by its own fiber.
    /// </summary>
    public class LinkMapViewModel : LinkMapViewModelBase,
        IHandle<VScoutIsDirtyMessage>,
        IHandle<VScoutConnectorPositionChangedMessage>,
        IHandle<VScoutMergedEventChangedMessage>,
        IHandle<VScoutConnectorAddEventMessage>,
        IHandle<VScoutCalculateTotalParametersMessage>,
        IHandle<VScoutValidateMessage>
    {
        public double PonSplitterRatio { get; set; }
        /// <summary>
        /// Passed unchanged to the summary calculator in CalculateSummary.
        /// </summary>
        public List<ApiLinkMapSourceTrace> SourceTraces { get; set; }

        /// <summary>
        /// Fallback candidates for NextWavelength, tried in this order once no wavelength used on
        /// connectors is still free.
        /// </summary>
        private static readonly int[] StandardWavelengths = {
            850, 1270, 1300, 1310, 1490, 1550, 1577, 1625, 1650
        };

        /// <summary>
        /// Kept in ascending wavelength order, because AddVScoutParameter takes the first entry
        /// whose wavelength is at least the requested one.
        /// </summary>
        private static readonly ApiLinkMapParameters[] DefaultApiLinkMapParameters = {
            new ApiLinkMapParameters { Wavelength = 850, BackscatteringCoeff = -72.0, RefractiveIndex = 1.490 },
            new ApiLinkMapParameters { Wavelength = 1270, BackscatteringCoeff = -75.0, RefractiveIndex = 1.486 },
            new ApiLinkMapParameters { Wavelength = 1300, BackscatteringCoeff = -75.0, RefractiveIndex = 1.486 },
            new ApiLinkMapParameters { Wavelength = 1310, BackscatteringCoeff = -80.0, RefractiveIndex = 1.4677 },
            new ApiLinkMapParameters { Wavelength = 1490, BackscatteringCoeff = -81.0, RefractiveIndex = 1.468 },
            new ApiLinkMapParameters { Wavelength = 1550, BackscatteringCoeff = -81.0, RefractiveIndex = 1.4682 },
            new ApiLinkMapParameters { Wavelength = 1577, BackscatteringCoeff = -81.0, RefractiveIndex = 1.4682 },
            new ApiLinkMapParameters { Wavelength = 1625, BackscatteringCoeff = -81.0, RefractiveIndex = 1.4686 },
            new ApiLinkMapParameters { Wavelength = 1650, BackscatteringCoeff = -81.0, RefractiveIndex = 1.4686 }
        };

        /// <summary>
        /// CanDeleteConnector refuses a selected connector of any of these types.
        /// </summary>
        public static readonly ConnectorType[] NotDeletableTypes = {
            ConnectorType.LinkStart,
            ConnectorType.LinkEnd,
            ConnectorType.MergedEvent,
            ConnectorType.Ont
        };

        private IDisposable _vScoutParametersSubscription;
        /// <summary>
        /// Exists only while editing, so calculation requests that arrive outside edit mode are
        /// dropped.
        /// </summary>
        private ReplaySubject<object> _refreshReplaySubject;
        private IDisposable _refreshSubscription;
        /// <summary>
        /// Computed once in the constructor and assigned to every element on each Validate.
        /// </summary>
        private readonly LinkMapSpan _span;
        /// <summary>
        /// Reruns Validate when the pass/fail setting changes, since element validation reads
        /// Settings.
        /// </summary>
        private IDisposable _subscription;

        private ObservableCollection<VScoutParameterViewModel> _vScoutParameters;

        /*
         * Sum of events and fiber
        **/
        public ObservableCollection<VScoutParameterViewModel> VScoutParameters
        {
            get
            {
                return _vScoutParameters;
            }
            set
            {
                if (_vScoutParameters == value)
                {
                    return;
                }

                _vScoutParameters = value;

                NotifyOfPropertyChange(() => VScoutParameters);
            }
        }

        private IVScoutElement _selectedVScoutElement;

        public IVScoutElement SelectedVScoutElement
        {
            get
            {
                return _selectedVScoutElement;
            }
            set
            {
                if (_selectedVScoutElement == value)
                {
                    return;
                }

                // Both command guards depend on the selection, so they are re-raised together with
                // it.
                _selectedVScoutElement = value;

                NotifyOfPropertyChange(() => SelectedVScoutElement);
                NotifyOfPropertyChange(() => CanAddConnector);
                NotifyOfPropertyChange(() => CanDeleteConnector);
            }
        }

        /// <summary>
        /// Removes the selected connector, its following fiber and any merged connectors that trail
        /// it; call only when CanDeleteConnector is true.
        /// </summary>
        public void DeleteConnector()
        {
            var index = VScoutElements.IndexOf(SelectedVScoutElement);

            using (var connector = (VScoutConnectorViewModel)SelectedVScoutElement)
            {
                // Each RemoveAt shifts the next element into index, so every pass removes one
                // connector-fiber pair; with MergedEventCount 2 the loop runs 3 times and drops 6
                // elements.
                for (var i = 0; i < connector.MergedEventCount.GetValueOrDefault() + 1; i++)
                {
                    (VScoutElements[index] as IDisposable)?.Dispose();
                    (VScoutElements[index + 1] as IDisposable)?.Dispose();

                    VScoutElements.RemoveAt(index);
                    VScoutElements.RemoveAt(index);
                }

                // The connector is no longer in the list, so the handler finds the following
                // connector by distance and recomputes the fiber now in front of it.
                IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutConnectorPositionChangedMessage { VScoutConnectorViewModel = connector });
            }

            // After the removals, index holds the connector that followed the removed block.
            SelectedVScoutElement = VScoutElements[index];

            Validate();
        }

        public bool CanDeleteConnector
        {
            get
            {
                // Three elements is the minimum map of start connector, fiber and end connector.
                if (VScoutElements.Count <= 3)
                {
                    return false;
                }

                var connector = SelectedVScoutElement as IVScoutConnector;
                if (connector == null)
                {
                    return false;
                }

                foreach (var type in NotDeletableTypes)
                {
                    if (connector.Type == type)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Splits the selected fiber by inserting a new connector and fiber after it; call only
        /// when CanAddConnector is true.
        /// </summary>
        public void AddConnector()
        {
            var fiberPosition = VScoutElements.IndexOf(SelectedVScoutElement);

            // A fiber is always followed by a connector, so the cast targets the connector closing
            // the selected fiber.
            var nextConnector = (VScoutConnectorViewModel)VScoutElements[fiberPosition + 1];

            VScoutConnectorViewModel prevConnector = null;
            // Walks back to the nearest element castable to VScoutConnectorViewModel; the code
            // relies on one existing, since prevConnector is dereferenced below.
            for (var i = fiberPosition - 1; 0 <= i; i--)
            {
                prevConnector = VScoutElements[i] as VScoutConnectorViewModel;
                if (prevConnector != null)
                {
                    break;
                }
            }

            var connector = (VScoutConnectorViewModel)new VScoutConnectorViewModel
            {
                Type = ConnectorType.Unknown,
                Events = new ObservableCollection<VScoutEventViewModel>(prevConnector.Events.Concat(nextConnector.Events).GroupBy(e => e.Wavelength).Select(g =>
                {
                    // Reflectance type is kept only when all grouped events agree, otherwise the
                    // value 0 is cast to the enum.
                    var reflectanceTypes = g.Select(e => e.ReflectanceType).Distinct().ToArray();
                    return new VScoutEventViewModel
                    {
                        Wavelength = g.Key,
                        Position = (VScoutElements[fiberPosition - 1].DistanceKm + nextConnector.DistanceKm) / 2.0,
                        ReflectanceType =
                            (ApiLinkMapReflectanceType)(reflectanceTypes.Length == 1 ? (int)reflectanceTypes[0] : 0)
                    }.Init();
                }))
            }.Init();

            // Inserting the fiber and then the connector at the same index yields fiber, new
            // connector, new fiber, next connector, preserving the alternation.
            VScoutElements.Insert(fiberPosition + 1, new VScoutFiberViewModel().Init());
            VScoutElements.Insert(fiberPosition + 1, connector);

            // Lets the position handler recompute the lengths of the fibers on both sides of the
            // new connector.
            IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutConnectorPositionChangedMessage { VScoutConnectorViewModel = connector });

            Validate();
        }

        /// <summary>
        /// True only for a selected fiber whose next element is not a merged-event connector.
        /// </summary>
        public bool CanAddConnector
        {
            get
            {
                var fiber = SelectedVScoutElement as VScoutFiberViewModel;
                if (fiber == null)
                {
                    return false;
                }

                // Assumes a fiber is never the last element; the cast result is dereferenced
                // without a null check.
                var nextConnector = VScoutElements[VScoutElements.IndexOf(fiber) + 1] as IVScoutConnector;

                return !(nextConnector.Type == ConnectorType.MergedEvent);
            }
        }

        /*
         * Delete VScout parameter 
         **/

        public bool CanDeleteVScoutParameter
        {
            // At least one parameter must remain.
            get { return VScoutParameters.Count > 1; }
        }

        public void DeleteVScoutParameter(VScoutParameterViewModel vScoutParameterViewModel)
        {
            VScoutParameters.Remove(vScoutParameterViewModel);
            NotifyOfPropertyChange("CanDeleteVScoutParameter");

            Validate();
        }

        /*
         * Add VScout parameter 
         **/

        public bool CanAddVScoutParameter
        {
            get { return true; }
        }

        /// <summary>
        /// Adds a parameter for an unused wavelength, preferring wavelengths already used by
        /// connector events, with default coefficients taken from the nearest table entry at or
        /// above it.
        /// </summary>
        public void AddVScoutParameter()
        {
            var usedWavelengths = VScoutParameters
                .Select(e => e.Wavelength)
                .Distinct()
                .ToArray();

            var niceToHaveWavelengths = VScoutElements
                .OfType<VScoutConnectorViewModel>()
                .SelectMany(c => c.Events.Select(e => e.Wavelength))
                .Distinct()
                .ToArray();

            var wavelength = NextWavelength(usedWavelengths, niceToHaveWavelengths);

            int i;

            // Stops at the first default whose wavelength is at least the chosen one; 1400 stops
            // at 1490, 1310 matches exactly.
            for (i = 0; i < DefaultApiLinkMapParameters.Length; i++)
            {
                if (wavelength <= DefaultApiLinkMapParameters[i].Wavelength)
                {
                    break;
                }
            }

            // A wavelength above every default leaves i equal to the table length; 1700 ends with
            // i 9, clamped to 8, the 1650 entry.
            i = Math.Min(Math.Max(0, i), DefaultApiLinkMapParameters.Length - 1);

            var apiLinkMapParameters = DefaultApiLinkMapParameters[i];

            VScoutParameters.Add(new VScoutParameterViewModel
            {
                Wavelength = wavelength,
                BackscatteringCoeff = apiLinkMapParameters.BackscatteringCoeff,
                RefractiveIndex = apiLinkMapParameters.RefractiveIndex,
            });

            // The count just changed, so the delete guard may flip from false to true.
            NotifyOfPropertyChange("CanDeleteVScoutParameter");

            Validate();
        }

        private bool _isValid;

        /// <summary>
        /// Holds the conjunction of every element's validity computed by Validate.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (_isValid == value)
                {
                    return;
                }
                _isValid = value;
                NotifyOfPropertyChange("IsValid");
            }
        }

        private string _wavelengthsValidated;

        /// <summary>
        /// Empty when no element reported a validated wavelength, otherwise a localized sentence
        /// listing them.
        /// </summary>
        public string WavelengthsValidated
        {
            get => _wavelengthsValidated;
            set
            {
                if (_wavelengthsValidated == value)
                {
                    return;
                }

                _wavelengthsValidated = value;
                NotifyOfPropertyChange("WavelengthsValidated");
            }
        }

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        public UserCloudSettings Settings => IoC.Get<UserCloudSettings>();

        /// <summary>
        /// When true, throttled refresh results are handled on the scheduler thread instead of
        /// being marshalled to the dispatcher.
        /// </summary>
        public bool IsUnitTesting { get; set; }

        /// <summary>
        /// Delegates to GenerateSor on the scheme editor part resolved from the container.
        /// </summary>
        public async Task TraceModeling()
        {
            var eventEditor = IoC.Get<ISchemeEditorPart>();
            await eventEditor.GenerateSor();
        }

        public ObservableCollection<SpanTotalItem> SpanSummary { get; } = new ObservableCollection<SpanTotalItem>();

        /// <summary>
        /// Order matters: elements, parameters and _span must be set before Validate, which assigns
        /// the span and reads the elements.
        /// </summary>
        public LinkMapViewModel(IFileEditor fileEditor, ApiLinkMap apiLinkMap)
            : base(fileEditor)
        {
            VScoutElements = new ObservableCollection<IVScoutElement>(FromApiLinkMapNodes.Convert(apiLinkMap.Nodes));

            // Parameters are sorted by wavelength once here; later additions are appended at the
            // end.
            VScoutParameters = new ObservableCollection<VScoutParameterViewModel>(apiLinkMap.Parameters.OrderBy(p => p.Wavelength).Select(p => new VScoutParameterViewModel
            {
                Wavelength = p.Wavelength,
                BackscatteringCoeff = p.BackscatteringCoeff,
                RefractiveIndex = p.RefractiveIndex
            }));

            PonSplitterRatio = apiLinkMap.PonSplitterRatio;
            SourceTraces = apiLinkMap.SourceTraces;

            _span = GetLinkMapSpan(apiLinkMap);

            _subscription = CompositionObserver.TrackProp(Settings)
                .RegisterHandler(s => s.EnableOtdrPassFail, _ => { Validate(); });

            Validate();
            CalculateTotalParameters();
            CalculateSummary();
        }

        /// <summary>
        /// Renumbers elements, assigns the span, validates each element with the current settings
        /// and rebuilds IsValid and WavelengthsValidated.
        /// </summary>
        private void Validate()
        {
            // Reset first so that a single invalid element in the loop makes the result false.
            IsValid = true;

            var wavelengthsValidated = new HashSet<int>();
            int connectorIndex = -1;

            foreach (var vScoutElement in VScoutElements)
            {
                // Connectors get consecutive numbers from 0 and each fiber takes the number of the
                // connector before it: C,F,C,F,C becomes 0,0,1,1,2.
                vScoutElement.Index = vScoutElement is VScoutConnectorViewModel
                    ? ++connectorIndex
                    : connectorIndex;
                vScoutElement.Span = _span;

                // Element Validate runs before the AND, so every element is validated even after
                // IsValid has become false.
                wavelengthsValidated.AddRange(vScoutElement.Validate(Settings));

                IsValid = IsValid && vScoutElement.IsValid;
            }

            var wavelengthsValidatedOrdered = wavelengthsValidated.OrderBy(x => x).ToArray();

            // Chooses the plural resource text when more than one wavelength was validated.
            var iDS_For_Wavelengths_Pass_Fail_Thresholds_Applied = wavelengthsValidatedOrdered.Length > 1
                ? Languages.Strings.IDS_For_Wavelengths_Pass_Fail_Thresholds_Applied
                : Languages.Strings.IDS_For_Wavelength_Pass_Fail_Thresholds_Applied;
            // Wavelengths are listed ascending, comma separated, e.g. "1310, 1550".
            WavelengthsValidated = wavelengthsValidatedOrdered.Length == 0
                ? string.Empty
                : string.Format(iDS_For_Wavelengths_Pass_Fail_Thresholds_Applied,
                    string.Join(", ", wavelengthsValidatedOrdered));
        }

        /// <summary>
        /// Converts API span parameters into begin and end node indexes, clamping either index when
        /// it falls outside the node range.
        /// </summary>
        public static LinkMapSpan GetLinkMapSpan(ApiLinkMap linkMap)
        {
            var linkMapSpan = new LinkMapSpan();

            // An empty node list gives maxIndex 0 rather than -1.
            var maxIndex = linkMap.Nodes.Count > 0 ? linkMap.Nodes.Count - 1 : 0;

            var spanParameters = linkMap.SpanParameters;
            if (spanParameters == null)
            {
                // Without span parameters the span covers every node, including both end events.
                linkMapSpan.BeginIndex = 0;
                linkMapSpan.EndIndex = maxIndex;
                linkMapSpan.IncludeBeginEvent = true;
                linkMapSpan.IncludeEndEvent = true;
                return linkMapSpan;
            }

            linkMapSpan.BeginIndex = spanParameters.BeginIndex;
            // The API end index counts back from the last node: with 5 nodes (maxIndex 4) and
            // EndIndex 1, the span ends at node 3.
            linkMapSpan.EndIndex = maxIndex - spanParameters.EndIndex;
            linkMapSpan.IncludeBeginEvent = spanParameters.BeginIncludesEventLoss;
            linkMapSpan.IncludeEndEvent = spanParameters.EndIncludesEventLoss;
            linkMapSpan.BeginCompensatedLoss = spanParameters.BeginCompensatedLoss;
            linkMapSpan.EndCompensatedLoss = spanParameters.EndCompensatedLoss;

            // A begin index outside 0..maxIndex falls back to 0.
            if (linkMapSpan.BeginIndex < 0 || linkMapSpan.BeginIndex > maxIndex)
            {
                linkMapSpan.BeginIndex = 0;
            }
            // An end before the begin or past the last node falls back to maxIndex.
            if (linkMapSpan.EndIndex < linkMapSpan.BeginIndex || linkMapSpan.EndIndex > maxIndex)
            {
                linkMapSpan.EndIndex = maxIndex;
            }

            return linkMapSpan;
        }
        #region "IHandle<VScoutIsDirtyMessage>"

        public void Handle(VScoutIsDirtyMessage message) => IsDirty = true;

        #endregion

        #region "IHandle<VScoutConnectorPositionChangedMessage>"

        /// <summary>
        /// Recomputes the lengths of the fibers next to a moved, added or removed connector, then
        /// lets SectionLengthFixer adjust sections around it and marks the map dirty.
        /// </summary>
        public void Handle(VScoutConnectorPositionChangedMessage message)
        {
            var connector = message.VScoutConnectorViewModel;
            var j = VScoutElements.IndexOf(connector);

            SectionLengthFixer sectionLengthFixer = new SectionLengthFixer()
            {
                VScoutElements = VScoutElements
            };

            // The connector was removed, so the first connector at or beyond its distance is found
            // among even positions; non-connectors give a null comparison, which is false.
            if (j < 0)
            {
                int i;
                for (i = 0; i < VScoutElements.Count; i += 2)
                {
                    if (connector.DistanceKm <= (VScoutElements[i] as IVScoutConnector)?.DistanceKm)
                    {
                        break;
                    }
                }
                // Clamped so that a distance beyond every connector targets the last element.
                i = Math.Min(i, VScoutElements.Count - 1);
                if (2 <= i)
                {
                    // The fiber before the found connector spans the gap to the connector two
                    // positions back: with connectors at 0 and 5 around it, its length becomes 5.
                    VScoutElements[i - 1].DistanceKm =
                        VScoutElements[i].DistanceKm - VScoutElements[i - 2].DistanceKm;

                    sectionLengthFixer.Fix(i);
                }
            }
            else
            {
                if (2 <= j)
                {
                    var fiber = VScoutElements[j - 1] as VScoutFiberViewModel;
                    var prevConnector = VScoutElements[j - 2] as IVScoutConnector;
                    if (fiber != null && prevConnector != null)
                    {
                        // The fiber's DistanceKm holds a length: a previous connector at 1.0 and
                        // this one at 3.0 give 2.0.
                        fiber.DistanceKm = connector.DistanceKm - prevConnector.DistanceKm;
                    }
                }

                // Ensures j + 2 exists before reading the following fiber and connector.
                if (j < VScoutElements.Count - 2)
                {
                    var fiber = VScoutElements[j + 1] as VScoutFiberViewModel;
                    var nextConnector = VScoutElements[j + 2] as IVScoutConnector;

                    if (fiber != null
                        && nextConnector != null)
                    {
                        fiber.DistanceKm = nextConnector.DistanceKm - connector.DistanceKm;
                    }
                }

                sectionLengthFixer.Fix(j);
            }

            IsDirty = true;
        }
        #endregion

        #region "IHandle<VScoutMergedEventChangedMessage>"

        /// <summary>
        /// Rebuilds the merged-event connectors trailing a connector from the merged list of its
        /// highest wavelength event that has any, updating, removing or inserting connector-fiber
        /// pairs as the count changes.
        /// </summary>
        public void Handle(VScoutMergedEventChangedMessage message)
        {
            var connector = message.VScoutConnectorViewModel;

            var i = VScoutElements.IndexOf(connector);

            var events = connector.Events.Where(e => 0 < e.Merged.Count).OrderByDescending(e => e.Wavelength)
                .FirstOrDefault()?.Merged;

            // update first merged

            int j = 0, k = 2;
            // j counts merged events and k is the offset of the j-th merged connector from the
            // owner, starting at 2; both carry over into the next two loops. With 3 existing and 1
            // new, one is updated and two pairs are then removed.
            for (; j < Math.Min(events?.Count ?? 0, connector.MergedEventCount ?? 0); j++, k += 2)
            {
                var e = events[j];

                var mergedConnector = (VScoutMergedConnectorViewModel)VScoutElements[i + k];

                mergedConnector.DistanceKm = e.Position;
                // An unknown reflectance type is stored as no reflectance value.
                mergedConnector.Reflectance = e.ReflectanceType == ApiLinkMapReflectanceType.Unknown ? (double?)null : e.Reflectance;
                mergedConnector.Loss = e.Loss;

                // The fiber before each merged connector spans from the element two positions
                // back, which is the owner or the previous merged connector.
                VScoutElements[i + k - 1].DistanceKm = mergedConnector.DistanceKm - VScoutElements[i + k - 2].DistanceKm;
            }

            // remove unmerged

            for (; j < connector.MergedEventCount; j++)
            {
                (VScoutElements[i + k] as IDisposable)?.Dispose();
                (VScoutElements[i + k - 1] as IDisposable)?.Dispose();
                // Removing the connector before its fiber leaves the fiber's index unchanged, and
                // k stays put because later pairs shift into place.
                VScoutElements.RemoveAt(i + k);
                VScoutElements.RemoveAt(i + k - 1);
            }

            // merge new

            for (; j < (events?.Count ?? 0); j++)
            {
                var insertIndex = i + k;
                var e = events[j];

                var mergedConnector = new VScoutMergedConnectorViewModel
                {
                    DistanceKm = e.Position,
                    Reflectance = e.ReflectanceType == ApiLinkMapReflectanceType.Unknown ? (double?)null : e.Reflectance,
                    Loss = e.Loss,
                    Type = ConnectorType.MergedEvent,
                    Wavelength = e.Wavelength
                };
                // The fiber's length is taken from the element at insertIndex - 2 before either
                // insert; the new fiber and connector then go ahead of the existing fiber, keeping
                // the alternation.
                AddOrInsert(insertIndex - 1, new VScoutFiberViewModel { DistanceKm = mergedConnector.DistanceKm - VScoutElements[insertIndex - 2].DistanceKm });
                AddOrInsert(insertIndex, mergedConnector);
                k += 2;
            }

            // Becomes null when no event has merged entries, so later loops treat it as zero.
            connector.MergedEventCount = events?.Count;

            // The element after the last merged connector, if any, is a connector whose preceding
            // fiber must be recomputed.
            if (i + k < VScoutElements.Count)
            {
                IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutConnectorPositionChangedMessage { VScoutConnectorViewModel = (VScoutConnectorViewModel)VScoutElements[i + k] });
            }
        }

        #endregion

        #region "IHandle<VScoutConnectorAddEventMessage>"

        /// <summary>
        /// Adds an event to the connector at its own position, using a wavelength it lacks and
        /// preferring wavelengths used on other connectors.
        /// </summary>
        public void Handle(VScoutConnectorAddEventMessage message)
        {
            var connector = message.VScoutConnectorViewModel;

            var usedWavelengths = connector.Events
                .Select(e => e.Wavelength)
                .Distinct()
                .ToArray();

            var niceToHaveWavelengths = VScoutElements.OfType<VScoutConnectorViewModel>().Where(c => c != connector)
                .SelectMany(c => c.Events.Select(e => e.Wavelength))
                .Distinct()
                .ToArray();

            var wavelength = NextWavelength(usedWavelengths, niceToHaveWavelengths);

            connector.Events.Add(new VScoutEventViewModel
            {
                Wavelength = wavelength,
                PreciseWavelength = wavelength,
                Position = connector.DistanceKm,
            }.Init());

            // The event count changed, so the connector's event-delete guard is re-raised.
            connector.NotifyOfPropertyChange("CanDeleteEvent");
        }

        #endregion

        #region "IHandle<VScoutCalculateTotalParametersMessage>"

        public void Handle(VScoutCalculateTotalParametersMessage message)
        {
            // Only queues the request; the throttled subscription performs the recalculation.
            _refreshReplaySubject?.OnNext(message);
        }

        #endregion

        #region "IHandle<VScoutValidateMessage>"

        public void Handle(VScoutValidateMessage message)
        {
            // Validates only the given element; the aggregate IsValid is left as it was.
            message.VScoutElement.Validate(Settings);
        }

        #endregion

        public override ApiLinkMap ToApiLinkMap()
        {
            return ToApiLinkMapConverter.Convert(this);
        }

        /// <summary>
        /// Entering edit mode initializes elements and sets up message, parameter and refresh
        /// subscriptions; leaving disposes them in turn and clears the fields.
        /// </summary>
        protected override void OnIsEditingChange()
        {
            base.OnIsEditingChange();

            if (IsEditing)
            {
                // Connectors sit at even indexes and fibers at odd ones, so each loop steps by
                // two.
                for (var j = 0; j < VScoutElements.Count; j += 2)
                {
                    (VScoutElements[j] as VScoutConnectorViewModel)?.Init();
                }

                for (var j = 1; j < VScoutElements.Count; j += 2)
                {
                    (VScoutElements[j] as VScoutFiberViewModel)?.Init();
                }

                // Needed for the Handle methods to receive messages.
                IoC.Get<IEventAggregator>().Subscribe(this);

                // Any collection change or edit of a parameter's wavelength or coefficients marks
                // the map dirty and requests a recalculation.
                _vScoutParametersSubscription = new CollectionTracker<VScoutParameterViewModel>(VScoutParameters)
                    .Group(g =>
                    {
                        g.WatchCollectionChange()
                            .WatchItemPropertyChange(p => p.Wavelength)
                            .WatchItemPropertyChange(p => p.BackscatteringCoeff)
                            .WatchItemPropertyChange(p => p.RefractiveIndex)
                            .NotifyPerOperation(_ =>
                            {
                                IsDirty = true;
                                Handle(new VScoutCalculateTotalParametersMessage());
                            });
                    });

                // Throttle waits for 500 ms without new requests, so a burst of edits triggers one
                // Validate and recalculation.
                _refreshReplaySubject = new ReplaySubject<object>(Scheduler.Default);
                var throttle = _refreshReplaySubject.Throttle(TimeSpan.FromMilliseconds(500));

                // The subject emits on the default scheduler, so results are moved to the
                // dispatcher before touching bound collections, except under unit testing.
                _refreshSubscription = (IsUnitTesting ? throttle : throttle.ObserveOnDispatcher())
                    .Subscribe(_ =>
                    {
                        Validate();
                        CalculateTotalParameters();
                        CalculateSummary();
                    });
            }
            else
            {
                for (var j = 0; j < VScoutElements.Count; j += 2)
                {
                    (VScoutElements[j] as VScoutConnectorViewModel)?.Dispose();
                }

                for (var j = 1; j < VScoutElements.Count; j += 2)
                {
                    (VScoutElements[j] as VScoutFiberViewModel)?.Dispose();
                }

                IoC.Get<IEventAggregator>().Unsubscribe(this);

                _vScoutParametersSubscription?.Dispose();
                _vScoutParametersSubscription = null;

                // The refresh subscription is disposed before its subject, and both fields are
                // nulled so later requests are ignored.
                _refreshSubscription?.Dispose();
                _refreshSubscription = null;

                _refreshReplaySubject?.Dispose();
                _refreshReplaySubject = null;
            }
        }

        /// <summary>
        /// Appends when the index equals the count, otherwise inserts.
        /// </summary>
        private void AddOrInsert(int insertIndex, IVScoutElement vScoutElement)
        {
            if (VScoutElements.Count == insertIndex)
            {
                VScoutElements.Add(vScoutElement);
            }
            else
            {
                VScoutElements.Insert(insertIndex, vScoutElement);
            }
        }

        /// <summary>
        /// For each parameter wavelength, sums fiber section lengths, fiber section losses plus
        /// event losses (null counted as 0), and computes ORL when at least two events exist.
        /// </summary>
        private void CalculateTotalParameters()
        {
            var connectors = VScoutElements.OfType<VScoutConnectorViewModel>().ToArray();
            var fibers = VScoutElements.OfType<VScoutFiberViewModel>().ToArray();

            foreach (var p in VScoutParameters)
            {
                var wavelength = p.Wavelength;

                var fiberParameters = fibers
                    .Where(f => f.FiberParameters != null)
                    .SelectMany(f => f.FiberParameters)
                    .Where(fp => fp.Wavelength == wavelength)
                    .ToArray();

                var events = connectors.SelectMany(c => c.Events)
                    .Where(e => e.Wavelength == wavelength)
                    .ToArray();

                // Only fiber parameter entries for this wavelength count; fibers with null
                // FiberParameters are skipped.
                p.TotalLength = fiberParameters.Sum(fp => fp.SectionLength);
                p.TotalLoss = fiberParameters.Sum(fp => fp.SectionLoss.GetValueOrDefault())
                              + events.Sum(e => e.Loss.GetValueOrDefault());
                p.TotalORL = events.Length >= 2
                    ? GetTotalOrl(events, p.BackscatteringCoeff, p.RefractiveIndex)
                    : (double?)null;
            }
        }

        private void CalculateSummary()
        {
            // The summary is rebuilt from scratch on every call.
            SpanSummary.Clear();

            var spans = new LinkMapSummaryCalculator<VScoutConnectorViewModel, VScoutEventViewModel>(_span, VScoutElements, SourceTraces);
            foreach (var span in spans.Calculate())
            {
                SpanSummary.Add(span);
            }
        }

        /// <summary>
        /// Events are in element order; A accumulates loss in dB from the start, and Y holds the
        /// matching linear factor used to scale each backscatter and reflection contribution.
        /// </summary>
        private static double? GetTotalOrl(VScoutEventViewModel[] events, double bc, double ri)
        {
            // Converts nepers to dB, about 4.343; dividing a dB attenuation by it gives alpha.
            var DbKS = 10.0 * Math.Log10(Math.Exp(1.0));
            var A = new List<double>(events.Length) { events[0].Loss.GetValueOrDefault() };
            var Y = new List<double>(events.Length) { CalcY(A[0]) };

            var orl = 0.0;
            for (var i = 1; i < events.Length; i++)
            {
                var e = events[i];
                var len = e.Position - events[i - 1].Position;

                // Uses the event loss over the segment length when both exist and the length is
                // not near zero, otherwise the default attenuation for the wavelength.
                var fiberAttenuation = e.Loss != null && 1.0E-8 <= Math.Abs(len)
                    ? (double)e.Loss / len
                    : LinkMapSummaryCalculator.GetDefaultAttenuation(e.Wavelength, false);

                var L = len;
                var Ai = e.Loss.GetValueOrDefault();
                var yi = A.Last() + fiberAttenuation * L + Ai;
                var yij = Y.Last();

                var alpha = fiberAttenuation / DbKS;

                A.Add(yi);
                Y.Add(CalcY(yi));

                // Integrated backscatter over the segment; as alpha goes to zero the term tends to
                // 2L / y², e.g. L 2 with y 1 gives 4.
                orl += alpha != 0.0
                    ? (1 - Math.Exp(-2 * alpha * L)) / (yij * yij * alpha)
                    : 2 * L / (yij * yij);
            }

            var sium1 = 0.0;
            for (var i = 0; i < events.Length; i++)
            {
                var e = events[i];
                // Reflections of merged events are added to the event's own linear reflectance.
                var rk = CalcR(e.ReflectanceType, e.Reflectance)
                         + e.Merged.Sum(mergedEvent => CalcR(mergedEvent.ReflectanceType, mergedEvent.Reflectance));
                var gk = e.Loss.GetValueOrDefault();
                var zk = Math.Pow(10, 0.1 * gk);
                var yk = Y[i];
                sium1 += rk * zk * zk / (yk * yk);
            }

            // Converts the backscattering coefficient from dB to linear and scales it by 1e9.
            var bcNs = Math.Pow(10, 0.1 * bc) * 1.0E+09;

            // 299792.458 is the speed of light in km/s; the summed backscatter and reflection
            // powers are turned back into a positive dB return loss.
            return -10.0 * Math.Log10(bcNs * ri / 299792.458 * orl + sium1);
        }

        /// <summary>
        /// Converts reflectance from dB to linear, e.g. -40 dB gives 1e-4; an unknown type
        /// contributes nothing.
        /// </summary>
        private static double CalcR(ApiLinkMapReflectanceType reflectanceType, double reflectance)
        {
            return reflectanceType != ApiLinkMapReflectanceType.Unknown
                ? Math.Pow(10, 0.1 * reflectance)
                : 0.0;
        }

        /// <summary>
        /// Linear factor for a dB value, e.g. 3 dB gives about 1.995.
        /// </summary>
        private static double CalcY(double gamma)
        {
            return Math.Pow(10, 0.1 * gamma);
        }

        /// <summary>
        /// Returns the first nice-to-have wavelength not in use, else the first free standard
        /// wavelength, else the first free integer from 1000 up; used {1310, 1550} with nice {1550,
        /// 1625} gives 1625.
        /// </summary>
        private static int NextWavelength(int[] usedWavelengths, int[] niceToHaveWavelengths)
        {
            foreach (var niceToWavelength in niceToHaveWavelengths)
            {
                var vacant = false;
                foreach (var usedWavelength in usedWavelengths)
                {
                    if (niceToWavelength == usedWavelength)
                    {
                        vacant = true;
                        break;
                    }
                }

                if (!vacant)
                {
                    return niceToWavelength;
                }
            }

            foreach (var wavelength in StandardWavelengths)
            {
                var vacant = false;
                foreach (var usedWavelength in usedWavelengths)
                {
                    if (wavelength == usedWavelength)
                    {
                        vacant = true;
                        break;
                    }
                }

                if (!vacant)
                {
                    return wavelength;
                }
            }

            // Reached only when every standard wavelength is taken; throws when all of 1000 to
            // 9999 are in use.
            for (var wavelength = 1000; wavelength < 10000; wavelength++)
            {
                var vacant = false;
                foreach (var usedWavelength in usedWavelengths)
                {
                    if (wavelength == usedWavelength)
                    {
                        vacant = true;
                        break;
                    }
                }

                if (!vacant)
                {
                    return wavelength;
                }
            }

            throw new ArgumentException("Cannot set new wavelength less then 10000nm");
        }
    }
}
