/*
 * Holds the editable values of one measured event and a list of merged entries, and raises change
 * notifications only when a value really changes; doubles within 1e-8 count as equal. Init must
 * run before the list is used: it creates Merged if it is missing and subscribes to it. After
 * that, adding, removing or editing an entry's position, loss or reflectance pulses PingParent and
 * queues dirty and total-recalculation messages on the UI thread. AddMergedEvent seeds new entries
 * from existing values, and Dispose ends the subscription.
 */
#region Namespaces

using System;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

#endregion

namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutEventViewModel : PropertyChangedBase, IDisposable, IVScoutEvent
    {
        /// <summary>
        /// Doubles closer than this are treated as equal by the setters, so setting Position from
        /// 1.0 to 1.000000005 keeps 1.0 and raises no notification.
        /// </summary>
        private const double Tolerance = 1e-8;

        /// <summary>
        /// Handle returned by the collection tracker in Init; disposing it stops the merged-entry
        /// watching.
        /// </summary>
        private IDisposable _subscription;

        private int _wavelength;
        private double _position;
        private double? _loss;
        private double? _level;
        private bool _lossIsValid;
        private ApiLinkMapReflectanceType _reflectanceType;
        private double _reflectance;
        private bool _reflectanceIsValid;
        private object _pingParent;
        private ApiLinkMapThresholdsCheckResult _thresholdsCheckResult;

        /// <summary>
        /// Settable, so a caller may supply a list before Init, and Init only creates one when this
        /// is null; AddMergedEvent and DeleteMergedEvent need it to be non-null.
        /// </summary>
        public ObservableCollection<VScoutMergedEventViewModel> Merged { get; set; }

        public int Wavelength
        {
            get => _wavelength;
            set
            {
                if (_wavelength == value)
                    return;
                _wavelength = value;
                NotifyOfPropertyChange(() => Wavelength);
            }
        }

        public double PreciseWavelength { get; set; }

        public double Position
        {
            get => _position;
            set
            {
                // A NaN argument never satisfies this check, so it is stored and notified every
                // time it is assigned.
                if (Math.Abs(_position - value) < Tolerance)
                    return;
                _position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }

        public double? Loss
        {
            get => _loss;
            set
            {
                // Equals on the boxed nullables treats two nulls as equal and compares values
                // exactly, with no tolerance.
                if (Equals(_loss, value))
                    return;
                _loss = value;
                NotifyOfPropertyChange(() => Loss);
            }
        }

        public double? Level {
            get => _level;
            set
            {
                if (Equals(_level, value))
                    return;
                _level = value;
                NotifyOfPropertyChange(() => Level);
            }
        }

        public bool LossIsValid
        {
            get => _lossIsValid;
            set
            {
                if (_lossIsValid == value)
                    return;
                _lossIsValid = value;
                NotifyOfPropertyChange(() => LossIsValid);
            }
        }

        public ApiLinkMapReflectanceType ReflectanceType
        {
            get => _reflectanceType;
            set
            {
                if (_reflectanceType == value)
                    return;
                _reflectanceType = value;
                NotifyOfPropertyChange(() => ReflectanceType);
            }
        }

        public double Reflectance
        {
            get => _reflectance;
            set
            {
                if (Math.Abs(_reflectance - value) < Tolerance)
                    return;
                _reflectance = value;
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        public bool ReflectanceIsValid
        {
            get => _reflectanceIsValid;
            set
            {
                if (_reflectanceIsValid == value)
                    return;
                _reflectanceIsValid = value;
                NotifyOfPropertyChange(() => ReflectanceIsValid);
            }
        }

        public object PingParent
        {
            get => _pingParent;
            set
            {
                // Reference comparison: Init assigns a fresh object on each tracked change, so
                // this guard never blocks it and PropertyChanged for PingParent fires every time,
                // giving listeners a pulse that carries no data.
                if (_pingParent == value)
                    return;
                _pingParent = value;
                NotifyOfPropertyChange(() => PingParent);
            }
        }

        public ApiLinkMapThresholdsCheckResult ThresholdsCheckResult
        {
            get => _thresholdsCheckResult;
            set
            {
                if (_thresholdsCheckResult == value)
                    return;
                _thresholdsCheckResult = value;
                NotifyOfPropertyChange(() => ThresholdsCheckResult);
            }
        }

        /// <summary>
        /// The new entry copies only position, loss and reflectance fields, so its Wavelength,
        /// Level and validity flags keep their default values.
        /// </summary>
        public void AddMergedEvent()
        {
            // With an empty list this is null, and every field below falls back to this event's
            // own value.
            var last = Merged.LastOrDefault();

            // Each field falls back separately: if a last entry exists but its Loss is null, the
            // new entry takes this event's Loss, so a null last.Loss with Loss 0.3 gives 0.3.
            Merged.Add(new VScoutMergedEventViewModel
            {
                Position = last?.Position ?? Position,
                Loss = last?.Loss ?? Loss,
                ReflectanceType = last?.ReflectanceType ?? ReflectanceType,
                Reflectance = last?.Reflectance ?? Reflectance
            });
        }

        /// <summary>
        /// Always true, so under Caliburn's Can-prefix guard convention an action bound to
        /// AddMergedEvent is never disabled.
        /// </summary>
        public bool CanAddMergedEvent => true;

        /// <summary>
        /// True for every reflectance type other than None.
        /// </summary>
        public bool IsReflective => ReflectanceType != ApiLinkMapReflectanceType.None;

        public double? SectionLoss { get; set; }

        public bool Dwdm { get; set; }

        public void DeleteMergedEvent(VScoutMergedEventViewModel mergedEvent)
        {
            Merged.Remove(mergedEvent);
        }

        public VScoutEventViewModel Init()
        {
            if (Merged == null)
                Merged = new ObservableCollection<VScoutMergedEventViewModel>();

            // Subscription
            _subscription = new CollectionTracker<VScoutMergedEventViewModel>(Merged)
                .Group(g =>
                {
                    // First group: a collection change, or a change to any of the four watched
                    // item properties, replaces PingParent with a new object and so raises its
                    // notification.
                    g.WatchCollectionChange()
                        .WatchItemPropertyChange(me => me.Position)
                        .WatchItemPropertyChange(me => me.Loss)
                        .WatchItemPropertyChange(me => me.Reflectance)
                        .WatchItemPropertyChange(me => me.ReflectanceType)
                        .NotifyPerOperation(_ =>
                        {
                            PingParent = new object();
                        });
                })
                .Group(g =>
                {
                    // Second group watches the same sources but publishes messages instead, so
                    // both reactions follow every tracked edit.
                    g.WatchCollectionChange()
                        .WatchItemPropertyChange(me => me.Position)
                        .WatchItemPropertyChange(me => me.Loss)
                        .WatchItemPropertyChange(me => me.Reflectance)
                        .WatchItemPropertyChange(me => me.ReflectanceType)
                        .NotifyPerOperation(() =>
                        {
                            // The dirty message is queued before the total-recalculation message.
                            SendIsDirtyMessage();
                            SendCalculateTotalParametersMessage();
                        });
                });

            return this;
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            // Nulling the handle makes a repeated Dispose a no-op.
            _subscription = null;
        }

        private static void SendIsDirtyMessage()
        {
            // BeginPublishOnUIThread posts delivery asynchronously to the UI thread, so handlers
            // run after the current change notification rather than inside it.
            IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutIsDirtyMessage());
        }

        private static void SendCalculateTotalParametersMessage()
        {
            IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutCalculateTotalParametersMessage());
        }
    }
}
