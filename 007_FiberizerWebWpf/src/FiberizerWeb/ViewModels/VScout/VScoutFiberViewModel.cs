/*
 * Groups the per-wavelength section parameters of one fiber and checks their attenuation against
 * thresholds. Init subscribes to FiberParameters so that edits recompute attenuation and queue
 * dirty, total-recalculation and validate messages. Validate sets each parameter's validity flag
 * and the fiber's overall IsValid. Dispose ends the subscription.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

#endregion

namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutFiberViewModel : PropertyChangedBase, IVScoutElement, IDisposable
    {
        private const double Tolerance = 1e-8;

        private IDisposable _subscription;
        private double _distanceKm;
        private bool _isSelected;
        private bool _outOfSpan2;

        /// <summary>
        /// Get-only and created together with the object, so Init can subscribe to it right after
        /// construction.
        /// </summary>
        public ObservableCollection<VScoutFiberParameterViewModel> FiberParameters { get; } =
            new ObservableCollection<VScoutFiberParameterViewModel>();

        public int Index { get; set; }

        public LinkMapSpan Span { get; set; }

        public double DistanceKm
        {
            get => _distanceKm;
            set
            {
                if (Math.Abs(_distanceKm - value) < Tolerance)
                    return;
                _distanceKm = value;
                NotifyOfPropertyChange(() => DistanceKm);
            }
        }

        private bool _isValid = true;

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value)
                    return;
                _isValid = value;
                NotifyOfPropertyChange(() => IsValid);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        /// <summary>
        /// False when Span is null. IsInsideSpan and OutOfSpan are computed and raise no
        /// notifications of their own, unlike the stored OutOfSpan2.
        /// </summary>
        public bool IsInsideSpan => Span?.HasFiber(Index) ?? false;

        public bool OutOfSpan => !IsInsideSpan;

        public bool OutOfSpan2
        {
            get => _outOfSpan2;
            set
            {
                if (_outOfSpan2 == value)
                    return;
                _outOfSpan2 = value;
                NotifyOfPropertyChange(() => OutOfSpan2);
            }
        }

        public IVScoutElement Init()
        {
            _subscription = new CollectionTracker<VScoutFiberParameterViewModel>(FiberParameters)
                .WatchItemPropertyChangeNotifyPerItem(fp => fp.SectionLoss, fp =>
                {
                    // The dirty message is queued before this item's attenuation is recomputed;
                    // SectionLength edits below recompute without a dirty message.
                    SendIsDirtyMessage();
                    fp.CalculateSectionAttenuation();
                })
                .WatchItemPropertyChangeNotifyPerItem(fp => fp.SectionLength, fp => fp.CalculateSectionAttenuation())
                .Group(g =>
                {
                    // Any collection change, or any wavelength, length or loss edit, queues the
                    // total-recalculation message and then a validate message naming this fiber.
                    g.WatchCollectionChange()
                        .WatchItemPropertyChange(fp => fp.Wavelength)
                        .WatchItemPropertyChange(fp => fp.SectionLength)
                        .WatchItemPropertyChange(fp => fp.SectionLoss)
                        .NotifyPerOperation(_ =>
                        {
                            SendCalculateTotalParametersMessage();
                            SendValidateMessage(this);
                        });
                });

            return this;
        }

        /// <summary>
        /// Returns the wavelengths whose attenuation was actually compared with a threshold, added
        /// once per parameter that reached the comparison, so duplicates are possible.
        /// </summary>
        public List<int> Validate(IVscoutValidationSettings settings)
        {
            var wavelengthsValidated = new List<int>();
            // Records the wavelength as a side effect and passes the comparison result through; it
            // runs only when every earlier operand of the || chain is false.
            Func<bool, int, bool> wvSetter = (x, wavelength) =>
            {
                wavelengthsValidated.Add(wavelength);
                return x;
            };

            var ignoreAttenuation = !settings.EnableOtdrPassFail;

            // Reset first so IsValid ends as the AND of all parameter results; with no parameters
            // it stays true and the list is empty.
            IsValid = true;
            foreach (var fp in FiberParameters)
            {
                // The order of the || operands matters. Disabled pass/fail, a fiber outside the
                // span, or no threshold for the wavelength all pass without being recorded.
                // Otherwise positive infinity fails without being recorded, and attenuation 0.4
                // against threshold 0.35 fails and records the wavelength. A null attenuation
                // counts as 0.
                fp.SectionAttenationIsValid =
                    ignoreAttenuation || !IsInsideSpan ||
                    !settings.TryGetAttenuation(fp.Wavelength, out var attenuation) ||
                    (fp.SectionAttenuation.GetValueOrDefault() != double.PositiveInfinity &&
                     wvSetter(fp.SectionAttenuation.GetValueOrDefault() <= attenuation, fp.Wavelength));

                IsValid = IsValid && fp.SectionAttenationIsValid;
            }

            return wavelengthsValidated;
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
        }

        private static void SendIsDirtyMessage()
        {
            IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutIsDirtyMessage());
        }

        private static void SendCalculateTotalParametersMessage()
        {
            IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutCalculateTotalParametersMessage());
        }

        private static void SendValidateMessage(IVScoutElement vScoutElement)
        {
            IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutValidateMessage { VScoutElement = vScoutElement });
        }
    }
}
