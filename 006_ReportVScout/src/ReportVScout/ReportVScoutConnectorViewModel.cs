/*
 * A report view model for one connector position on a link map, summarising the measured events
 * found there. Init averages the event positions into DistanceKm and picks the event with the
 * highest reflectance and the one with the highest loss, and those two events back the Reflectance
 * and Loss properties. Validate then checks each event, and the events merged into it, against
 * per-wavelength pass/fail thresholds and sets validity flags on the events and on the connector.
 * Events must be set before Init, and Init must run before Validate, because Validate uses the
 * picked events to decide whether the connector-level flags are combined.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerReport.VScout.ViewModels
{
    public class ReportVScoutConnectorViewModel : IVScoutOrdinaryConnector<ReportVScoutEventViewModel>
    {
        public int Index { get; set; }
        public LinkMapSpan Span { get; set; }
        /// <summary>
        /// Only connectors inside the span and not at its end index are tested by Validate; every
        /// other connector passes.
        /// </summary>
        public bool IsInsideSpanAndNoFiberEnd => IsInsideSpan && !IsSpanEnd;
        private bool IsInsideSpan => Span.HasElement(Index);
        public bool OutOfSpan => !IsInsideSpan;
        private bool IsSpanBegin => Index == Span.BeginIndex;
        private bool IsSpanEnd => Index == Span.EndIndex;

        public double? Reflectance => _eventWithReflectance?.Reflectance;
        public double? Loss => _eventWithLoss?.Loss;

        public double DistanceKm { get; set; }

        public ConnectorType Type { get; set; }

        public bool ReflectanceIsValid { get; set; }

        public bool LossIsValid { get; set; }

        public bool IsValid { get; private set; }

        public bool IsSelected { get; set; }

        public int? SplitterInRatio { get; set; }
        public int? SplitterOutRatio { get; set; }

        public int? MergedEventCount { get; set; }

        public string Index2 { get; set; }
        public string IndexReversed2 { get; set; }
        public bool OutOfSpan2 { get; set; }
        public bool OutOfSpanWithEventLoss { get; set; }

        private ReportVScoutEventViewModel _eventWithReflectance;
        private ReportVScoutEventViewModel _eventWithLoss;

        public ObservableCollection<ReportVScoutEventViewModel> Events { get; set; }
        public ReportVScoutConnectorViewModel Init()
        {
            CalcDistanceKm();
            CalcReflectance();
            CalcLoss();
            return this;
        }

        /// <summary>
        /// Returns the wavelength of each threshold comparison actually made, so a wavelength
        /// repeats when several events share it.
        /// </summary>
        public List<int> Validate(IVscoutValidationSettings settings)
        {
            var wavelengthsValidated = new List<int>();

            // Records the wavelength and passes the comparison through; as the last operand of
            // each || chain it runs only when no skip condition held and a threshold was found.
            Func<bool, int, bool> rememberWavelength = (x, wavelength) =>
            {
                wavelengthsValidated.Add(wavelength);
                return x;
            };

            // Null settings or disabled pass/fail makes every check true, and the short-circuit
            // then keeps settings from being dereferenced.
            var disableTests = !(settings?.EnableOtdrPassFail ?? false);

            // Reset before the loops so a later call does not keep failures from an earlier one.
            ReflectanceIsValid = LossIsValid = IsValid = true;
            foreach (var e in Events)
            {
                e.ReflectanceIsValid = disableTests || !IsInsideSpanAndNoFiberEnd || !settings.ReflectanceActive ||
                                       !settings.TryGetReflectance(e.Wavelength, out var reflectance) ||
                                       rememberWavelength(e.Reflectance <= reflectance, e.Wavelength);

                // Reflective events are held to the connector-loss limit and others to the
                // splice-loss limit; an event without a loss value passes.
                e.LossIsValid = disableTests || !IsInsideSpanAndNoFiberEnd ? true :
                    e.IsReflective ?
                        (!settings.ConnectorLossActive || !e.Loss.HasValue || !settings.TryGetConnectorLoss(e.Wavelength, out var connectorLoss) ||
                            rememberWavelength(e.Loss <= connectorLoss, e.Wavelength))
                        :
                        (!settings.SpliceLossActive || !e.Loss.HasValue || !settings.TryGetSpliceLoss(e.Wavelength, out var spliceLoss) ||
                            rememberWavelength(e.Loss <= spliceLoss, e.Wavelength));

                // Merged events use the parent event's wavelength for their threshold, and their
                // results feed IsValid directly.
                foreach (var m in e.Merged)
                {
                    m.ReflectanceIsValid = disableTests || !IsInsideSpanAndNoFiberEnd || !settings.ReflectanceActive ||
                                           !settings.TryGetReflectance(e.Wavelength, out reflectance) ||
                                           rememberWavelength(m.Reflectance <= reflectance, e.Wavelength);
                    IsValid = IsValid && m.ReflectanceIsValid;
                }
            }

            // The connector flags are combined only when Init found such an event, otherwise they
            // stay true; e.g. losses 0.2 and 0.5 against a 0.3 limit make LossIsValid and IsValid
            // false.
            if (_eventWithReflectance != null)
            {
                ReflectanceIsValid = Events.Where(x => x.ReflectanceType != ApiLinkMapReflectanceType.NoReflectance).All(x => x.ReflectanceIsValid);
                IsValid = IsValid && ReflectanceIsValid;
            }

            if (_eventWithLoss != null)
            {
                LossIsValid = Events.Where(x => x.Loss != null).All(x => x.LossIsValid);
                IsValid = IsValid && LossIsValid;
            }

            return wavelengthsValidated;
        }

        private void CalcDistanceKm()
        {
            // Mean of the event positions, or 0 with no events; positions 1.2 and 1.4 give 1.3.
            DistanceKm = Events.Count > 0 ? Events.Average(e => e.Position) : 0;
        }

        /// <summary>
        /// Keeps the first event holding the largest reflectance, so on a tie the earlier event
        /// wins; -40 beats -55.
        /// </summary>
        private void CalcReflectance()
        {
            var events = Events.Where(x => x.ReflectanceType != ApiLinkMapReflectanceType.NoReflectance).ToArray();
            _eventWithReflectance = null;
            if (events.Length > 0)
            {
                _eventWithReflectance = events[0];
                for (int i = 1; i < events.Length; i++)
                {
                    if (_eventWithReflectance.Reflectance < events[i].Reflectance)
                    {
                        _eventWithReflectance = events[i];
                    }
                }
            }
        }

        private void CalcLoss()
        {
            // LinkEnd connectors report no loss, which also makes Validate skip the LossIsValid
            // check.
            if (Type == ConnectorType.LinkEnd)
            {
                _eventWithLoss = null;
                return;
            }
            var events = Events.Where(x => x.Loss != null).ToArray();
            _eventWithLoss = null;
            if (events.Length > 0)
            {
                _eventWithLoss = events[0];
                for (int i = 1; i < events.Length; i++)
                {
                    if (_eventWithLoss.Loss < events[i].Loss)
                    {
                        _eventWithLoss = events[i];
                    }
                }
            }
        }
    }
}
