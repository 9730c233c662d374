/*
 * Base view model for a set of named markers on a document. Document.ActiveMarkersVm refers to at
 * most one instance at a time. Activate deactivates the current holder, claims the slot, then
 * either restores marker positions from the document's metainfo, keyed by the subclass's type
 * name, or spreads the markers evenly over the viewport. Deactivate writes the positions back
 * before it releases the slot. The class also holds loss, reflectance, attenuation, LSA line and
 * highlight values that notify bindings when they change, plus the event calculation modes and the
 * current mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brasazo.PortableGeometry;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SharedCommons.Miscellanea;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.Infrastructure;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Markers;
using System.Xml.Linq;
using Brasazo.SorExaminer.InputModes;

namespace FiberizerWeb.InputModes.Base
{
    public abstract class MarkersViewModel : PropertyChangedBase
    {
        private DocumentViewModel _document;

        private Db _loss;
        private Db _reflectance;
        private DbByKm _attenuation;

        private LsaLineData _lsaLinePointsM1M2;
        private LsaLineData _lsaLinePointsM3M4;

        private HighlightAreaData _highlightArea;

        public bool IsReadOnly
        {
            get
            {
                // Computed on each read from Document, which must be set.
                return !Document.IsEditing;
            }
        }

        /// <summary>
        /// Set by subclasses. LoadMarkers, SaveMarkers and the positioning methods all work on this
        /// array and match stored entries by Controller.Name.
        /// </summary>
        public Controller[] Markers { get; protected set; }

        public Bond[] Bonds { get; protected set; }


        /// <summary>
        /// Resolved through Caliburn's IoC container on every read, not cached.
        /// </summary>
        public UserCloudSettings UserCloudSettings => IoC.Get<UserCloudSettings>();

        /// <summary>
        /// Позволяет частично заблокировать авто обновление отчета
        /// </summary>
        protected readonly Flag SeaseUpdating = new Flag();

        /// <summary>
        /// Starts true; LoadMarkers turns it off while it writes restored values and turns it back
        /// on afterwards.
        /// </summary>
        private bool _bondsEnabled = true;

        public const double NormMarkersEventIntactThreshold = 0.000001;

        private EventCalculationMode _currentEventCalculationMode;

        protected MarkersViewModel()
        {
            // Each mode turns a list of values and the current value into one number. Current
            // ignores the list, and the others take the list's average, minimum or maximum; LINQ's
            // Average, Min and Max throw on an empty list.
            AvailableEventCalculationModes = new List<EventCalculationMode>
            {
                new EventCalculationMode("IDS_EventCalculationMode_Current", (list, currentValue) => currentValue),
                new EventCalculationMode("IDS_EventCalculationMode_Average", (list, currentValue) => list.Average()),
                new EventCalculationMode("IDS_EventCalculationMode_Min",     (list, currentValue) => list.Min()),
                new EventCalculationMode("IDS_EventCalculationMode_Max",     (list, currentValue) => list.Max())
            };

            // The Current mode is the default because it is first in the list.
            CurrentEventCalculationMode = AvailableEventCalculationModes.First();
        }

        public virtual DocumentViewModel Document
        {
            get { return _document; }
            set
            {
                if (ReferenceEquals(_document, value))
                    return;

                _document = value;
                // CanActivate and IsActive both read Document, so both are announced again when it
                // changes.
                NotifyOfPropertyChange(() => Document);
                NotifyOfPropertyChange(() => CanActivate);
                NotifyOfPropertyChange(() => IsActive);
            }
        }


        public bool BondsEnabled
        {
            get { return _bondsEnabled; }
            set
            {
                if (_bondsEnabled == value)
                    return;

                _bondsEnabled = value;
                NotifyOfPropertyChange(() => BondsEnabled);

                // Pushes the new state to every bond; the early return above skips this when the
                // value is unchanged.
                foreach (var bond in Bonds)
                    bond.IsEnabled = _bondsEnabled;
            }
        }

        protected abstract void UpdateParams();

        public Db Loss
        {
            get
            {
                return _loss;
            }
            set
            {
                if (_loss == value)
                    return;

                _loss = value;
                NotifyOfPropertyChange(() => Loss);
            }
        }

        public Db Reflectance
        {
            get { return _reflectance; }
            set
            {
                if (_reflectance == value)
                    return;

                _reflectance = value;
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        public DbByKm Attenuation
        {
            get { return _attenuation; }
            set
            {
                if (_attenuation == value)
                    return;

                _attenuation = value;
                NotifyOfPropertyChange(() => Attenuation);
            }
        }

        public LsaLineData LsaLinePointsM1M2
        {
            get { return _lsaLinePointsM1M2; }
        }

        public void SetLsaLinePointsM1M2(double m1, double m2, Dictionary<ITrace, Lsa> lsaLines)
        {
            // Always replaces the data and notifies, with no equality check, unlike the setters
            // above.
            _lsaLinePointsM1M2 = new LsaLineData(m1, m2, lsaLines);
            NotifyOfPropertyChange(() => LsaLinePointsM1M2);
        }

        public LsaLineData LsaLinePointsM3M4
        {
            get { return _lsaLinePointsM3M4; }
        }

        public void SetLsaLinePointsM3M4(double m3, double m4, Dictionary<ITrace, Lsa> lsaLines)
        {
            _lsaLinePointsM3M4 = new LsaLineData(m3, m4, lsaLines);
            NotifyOfPropertyChange(() => LsaLinePointsM3M4);
        }

        /// <summary>
        /// Область выделения.
        /// </summary>
        public HighlightAreaData HighlightArea
        {
            get { return _highlightArea; }
            set
            {
                // Uses Equals rather than a reference check, so assigning an equal area raises no
                // notification.
                if (Equals(value, _highlightArea))
                    return;
                _highlightArea = value;
                NotifyOfPropertyChange();
            }
        }

        public bool CanActivate
        {
            // The null check runs first, so IsActive, which dereferences Document, is never read
            // without a document.
            get { return Document != null && !IsActive; }
        }

        public bool IsActive
        {
            // True only when the document holds this exact instance.
            get { return Document.ActiveMarkersVm == this; }
            set
            {
                // Setting the current state again throws, because Activate and Deactivate both
                // check it.
                if (value)
                    Activate();
                else
                    Deactivate();
            }
        }

        public EventCalculationMode CurrentEventCalculationMode
        {
            get { return _currentEventCalculationMode; }
            set
            {
                // Null is ignored, so once the constructor has set a mode, the mode is never
                // cleared.
                if (ReferenceEquals(_currentEventCalculationMode, value) || value == null)
                    return;

                _currentEventCalculationMode = value;
                NotifyOfPropertyChange(() => CurrentEventCalculationMode);
            }
        }

        public IEnumerable<EventCalculationMode> AvailableEventCalculationModes { get; private set; }

        public void Activate()
        {
            if (IsActive)
                throw new InvalidOperationException("Cannot activate context that is already active");

            // Deactivating the previous holder first makes it save its own markers before the slot
            // changes hands.
            if (Document.ActiveMarkersVm != null)
                Document.ActiveMarkersVm.Deactivate();

            // The slot must be claimed before LoadMarkers runs, because BringToViewEvenly throws
            // unless this instance is the active one.
            Document.ActiveMarkersVm = this;

            LoadMarkers();

            // OnActivate runs after the markers are loaded, so subclasses see the restored
            // positions.
            OnActivate();

            NotifyOfPropertyChange(() => IsActive);
            NotifyOfPropertyChange(() => CanActivate);
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        private void LoadMarkers()
        {
            using (SeaseUpdating.Set())
            {
                object value;
                // Positions are stored under the runtime type name, so each subclass keeps its own
                // set in the document. When none are stored, the markers are spaced evenly
                // instead.
                if (!Document.Metainfo.Properties.Dictionary.TryGetValue(GetType().Name, out value))
                {
                    BringToViewEvenly();
                    return;
                }

                var ms = Markers;

                // Bonds are switched off while values are written one by one, then switched back
                // on at the end.
                BondsEnabled = false;

                var elements = ((XElement) value).Elements().ToList();

                // Data that already has an Ept entry, or that belongs to TwoMarkersViewModel, is
                // read by matching names directly. Single throws if a stored name matches no
                // marker or more than one, and SingleOrDefault throws if Ept appears twice.
                if (elements.SingleOrDefault(x => x.Name == "Ept") != null || GetType() == typeof (TwoMarkersViewModel))
                {
                    foreach (var x in elements)
                        ms.Single(c => c.Name == x.Name.LocalName).Value = double.Parse(x.Value, CultureInfo.InvariantCulture);
                }
                else
                {
                    foreach (var x in elements)
                    {
                        // Without Ept, the stored names shift: M3 becomes Ept, M4 becomes M3 and
                        // M5 becomes M4, while M1 and M2 stay the same. So saved M1 to M5 load
                        // into M1, M2, Ept, M3 and M4.
                        var convertName = x.Name.LocalName;

                        if (x.Name.LocalName == "M3")
                            convertName = "Ept";
                        else if (x.Name.LocalName == "M4")
                            convertName = "M3";
                        else if (x.Name.LocalName == "M5")
                            convertName = "M4";

                        // InvariantCulture matches the culture-independent number text that
                        // XElement writes in SaveMarkers, so values read back the same under any
                        // locale.
                        ms.Single(c => c.Name == convertName).Value = double.Parse(x.Value, CultureInfo.InvariantCulture);
                    }
                }

                BondsEnabled = true;
            }
        }

        private void SaveMarkers()
        {
            // Stores one markers element with one child element per marker, named after the marker
            // and holding its Value, under this type's name.
            Document.Metainfo.Properties.SetProperty(GetType().Name,
                new XElement("markers", Markers.Select(m => new XElement(m.Name, m.Value))));
        }

        public void Deactivate()
        {
            if (!IsActive)
                throw new InvalidOperationException("Cannot deactivate context that is not active");

            // Saving happens before the slot is cleared, while this instance is still the active
            // one.
            SaveMarkers();

            Document.ActiveMarkersVm = null;

            OnDeactivate();

            NotifyOfPropertyChange(() => IsActive);
            NotifyOfPropertyChange(() => CanActivate);
        }

        public void BringToViewEvenly()
        {
            using (SeaseUpdating.Set())
            {
                // Only the active instance may reposition markers.
                if (Document.ActiveMarkersVm != this)
                    throw new InvalidOperationException();

                var view = Document.ViewPort;
                var i = 0;
                foreach (var marker in Markers)
                    marker.Value = view.Left + view.Width / Markers.Length*(++i - 1/2.0);
            }
            // NotifyValue is called on each marker only after the using block ends, outside the
            // scope of SeaseUpdating.
            foreach (var marker in Markers)
                marker.NotifyValue();
        }

        public virtual void BringToView(Point p)
        {
            // Moves the marker nearest to p.X, by absolute distance, onto p.X. OrderBy is stable,
            // so on a tie the earlier marker in Markers is the one moved.
            Markers.OrderBy(m => Math.Abs(m - p.X)).First().Value = p.X;
        }
    }
}
