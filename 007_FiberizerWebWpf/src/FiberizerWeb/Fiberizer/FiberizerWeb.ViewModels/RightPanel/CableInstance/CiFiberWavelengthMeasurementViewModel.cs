/*
 * A per-wavelength measurement node under a fiber. Initialize copies precomputed SOR-derived
 * numbers from WavelengthMeasurement into properties that notify the view, then sets a pass/fail
 * status from three of the flags. ShowSorAsync first calls LoadSorFileViewModelAsync, which
 * fetches the linked SOR file through the DataStore and loads its data. It then wraps that file in
 * a single-trace document opened full-sized. WavelengthMeasurement must be assigned before
 * Initialize is called.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels.Files;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels.RightPanel.CableInstance
{
    public class CiFiberWavelengthMeasurementViewModel : PropertyChangedBase, ICiTreeNode
    {
        private CiTestStatus _ciTestStatus;
        private bool _isExpanded;
        /// <summary>
        /// Resolved once, when the node is constructed, so a DataStore must already be registered
        /// in the IoC container at that point.
        /// </summary>
        private readonly DataStore _dataStore = IoC.Get<DataStore>();
        private SingleTraceDocumentViewModel _singleTraceDocumentViewModel;
        /// <summary>
        /// These stay null until Initialize finds derived numbers. Their setters are private and
        /// are only called from Initialize.
        /// </summary>
        private double? _spanDistance;
        private double? _attenuation;
        private double _firstKeyEventLossLimit;
        private bool _isAttenuationOk;
        private bool _isSpanDistanceOk;
        private bool _isGoodQualityConnection;
        private bool _isEventsCountGreaterThenTwo;
        private bool _shouldShowDetails;
        private Guid? _sorFileId;

        public CiTestStatus CiTestStatus
        {
            get { return _ciTestStatus; }
            set
            {
                if (_ciTestStatus == value)
                    return;
                _ciTestStatus = value;
                NotifyOfPropertyChange(() => CiTestStatus);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }


        public IEnumerable<ICiTreeNode> Children { get; set; }
        public double Wavelength { get; set; }
        public SorFileDerivedNumbers SorFileDerivedNumbers { get; set; }
        public SorFileViewModel SorFileViewModel { get; set; }

        public SingleTraceDocumentViewModel SingleTraceDocumentViewModel
        {
            get { return _singleTraceDocumentViewModel; }
            set
            {
                // Compares references, so assigning the same document instance again raises no
                // notification.
                if (_singleTraceDocumentViewModel == value)
                    return;
                _singleTraceDocumentViewModel = value;
                NotifyOfPropertyChange(() => SingleTraceDocumentViewModel);
            }
        }

        public double? SpanDistance
        {
            get { return _spanDistance; }
            private set
            {
                // With nullable equality, null to null counts as unchanged, while null to a number
                // counts as a change and notifies.
                if (_spanDistance == value)
                    return;
                _spanDistance = value;
                NotifyOfPropertyChange(() => SpanDistance);
            }
        }

        public double? Attenuation
        {
            get { return _attenuation; }
            private set
            {
                if (_attenuation == value)
                    return;
                _attenuation = value;
                NotifyOfPropertyChange(() => Attenuation);
            }
        }

        public double FirstKeyEventLossLimit
        {
            get { return _firstKeyEventLossLimit; }
            private set
            {
                // Uses a tolerance instead of exact equality. Changing from 0.5 to 0.5000004
                // differs by less than 1e-6, so it is ignored and raises no notification.
                if (Math.Abs(_firstKeyEventLossLimit - value) < 1e-6)
                    return;
                _firstKeyEventLossLimit = value;
                NotifyOfPropertyChange(() => FirstKeyEventLossLimit);
            }
        }

        public bool IsAttenuationOk
        {
            get
            {
                return _isAttenuationOk;
            }
            private set
            {
                if (_isAttenuationOk == value)
                    return;
                _isAttenuationOk = value;
                NotifyOfPropertyChange(() => IsAttenuationOk);
            }
        }

        public bool IsSpanDistanceOk
        {
            get
            {
                return _isSpanDistanceOk;
            }
            private set
            {
                if (_isSpanDistanceOk == value)
                    return;
                _isSpanDistanceOk = value;
                NotifyOfPropertyChange(() => IsSpanDistanceOk);
            }
        }

        public bool IsGoodQualityConnection
        {
            get
            {
                return _isGoodQualityConnection;
            }
            private set
            {
                if (_isGoodQualityConnection == value)
                    return;
                _isGoodQualityConnection = value;
                NotifyOfPropertyChange(() => IsGoodQualityConnection);
            }
        }

        public bool IsEventsCountGreaterThenTwo
        {
            get { return _isEventsCountGreaterThenTwo; }
            private set
            {
                if (_isEventsCountGreaterThenTwo == value)
                    return;
                _isEventsCountGreaterThenTwo = value;
                NotifyOfPropertyChange(() => IsEventsCountGreaterThenTwo);
            }
        }

        public bool ShouldShowDetails
        {
            get { return _shouldShowDetails; }
            private set
            {
                if (_shouldShowDetails == value)
                    return;
                _shouldShowDetails = value;
                NotifyOfPropertyChange(() => ShouldShowDetails);
            }
        }

        public async Task LoadSorFileViewModelAsync()
        {
            // Returns without loading when no SOR file id is set, which leaves SorFileViewModel as
            // it was.
            if (!SorFileId.HasValue)
                return;
            try
            {
                var sorFileViewModel = await _dataStore.Current.GetFile(SorFileId.Value, true, true);
                // This is a hard cast. If the store returns another file type, the cast throws
                // before the assignment and SorFileViewModel keeps its earlier value. If LoadData
                // fails instead, the new view model is already assigned.
                SorFileViewModel = (SorFileViewModel)sorFileViewModel;
                await SorFileViewModel.LoadData();
            }
            catch (Exception)
            {
            }
        }

        public async Task ShowSorAsync()
        {
            try
            {
                await LoadSorFileViewModelAsync();
                // Loading can return silently, so this check stops the viewer from opening with
                // nothing. A view model from an earlier successful load stays in place and would
                // be shown again.
                if (SorFileViewModel == null)
                    return;
                // Calls the static Create on the SingleTraceDocumentViewModel type. The property
                // setter then notifies the view that a new document is available.
                SingleTraceDocumentViewModel = SingleTraceDocumentViewModel.Create(SorFileViewModel);
                // Set after the document is assigned, so the trace opens full-sized.
                SingleTraceDocumentViewModel.FullSizeManager.IsFullSized = true;
            }
            catch (Exception)
            {
            }
        }

        public Guid? SorFileId
        {
            get { return _sorFileId; }
            set
            {
                if (_sorFileId == value) return;
                _sorFileId = value;
                NotifyOfPropertyChange(() => SorFileId);
            }
        }

        public WavelengthMeasurement WavelengthMeasurement { get; set; }

        public CiFiberWavelengthMeasurementViewModel Initialize()
        {
            // WavelengthMeasurement must already be set, or this throws NullReferenceException.
            // The id is copied even when there are no derived numbers, so a trace can still be
            // shown for such a measurement.
            SorFileId = WavelengthMeasurement.SorFileId;

            var sorFileDerivedNumbers = WavelengthMeasurement.SorFileDerivedNumbers;
            // Without derived numbers the status keeps its initial value and ShouldShowDetails
            // stays false.
            if (sorFileDerivedNumbers != null)
            {
                IsGoodQualityConnection = sorFileDerivedNumbers.IsGoodQualityConnection;
                SpanDistance = sorFileDerivedNumbers.SpanDistance;
                Attenuation = sorFileDerivedNumbers.Attenuation;
                FirstKeyEventLossLimit = sorFileDerivedNumbers.FirstKeyEventLossLimit;
                IsAttenuationOk = sorFileDerivedNumbers.IsAttenuationOk;
                IsSpanDistanceOk = sorFileDerivedNumbers.IsSpanDistanceOk;
                IsEventsCountGreaterThenTwo = sorFileDerivedNumbers.IsEventsCountGreaterThenTwo;

                // If attenuation is ok, span is ok and there are not more than two events, the
                // status is Ok. If the events flag is true, the status is NotOk.
                // IsGoodQualityConnection and FirstKeyEventLossLimit are copied but play no part
                // in the status.
                CiTestStatus = IsAttenuationOk && IsSpanDistanceOk && !IsEventsCountGreaterThenTwo
                    ? CiTestStatus.Ok
                    : CiTestStatus.NotOk;
                ShouldShowDetails = true;
            }
            // Returns this node, so CiFiberViewModel can build and add it in one expression.
            return this;
        }
    }
}
