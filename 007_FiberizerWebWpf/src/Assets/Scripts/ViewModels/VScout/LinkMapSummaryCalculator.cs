/*
 * Computes per-wavelength span totals of length, latency, optical return loss and loss for the
 * connectors of a link map span. Calculate collects the wavelengths, picks the connectors whose
 * Index lies inside the span, and for each wavelength gathers their matching events before calling
 * the four helpers. Length feeds latency. Latency and ORL look up the source trace for that
 * wavelength and yield 0 without one. Loss is computed per connector so that the first and last
 * connectors in list order can be treated as span ends.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;

namespace FiberizerWeb.ViewModels.VScout
{
    public class LinkMapSummaryCalculator<TConnectorViewModel, TEventViewModel>
        where TConnectorViewModel: IVScoutOrdinaryConnector<TEventViewModel>
        where TEventViewModel: IVScoutEvent
    {
        private readonly LinkMapSpan _span;
        private readonly IList<IVScoutElement> _vscoutElements;
        private readonly IList<ApiLinkMapSourceTrace> _sourceTraces;


        public LinkMapSummaryCalculator(LinkMapSpan span,
            IList<IVScoutElement> vScoutElements, IList<ApiLinkMapSourceTrace> sourceTraces)
        {
            _span = span;
            _vscoutElements = vScoutElements;
            _sourceTraces = sourceTraces;
        }

        public SpanTotalItem[] Calculate()
        {
            // Wavelengths come from all connectors, not only those in the span, so a wavelength
            // with no in-span events still gets an item, with length, latency, ORL and loss all 0.
            var wavelengths = _vscoutElements
                .OfType<TConnectorViewModel>()
                .SelectMany(c => c.Events.Select(e => e.Wavelength))
                .Distinct()
                .OrderBy(w => w)
                .ToArray();
            
            // Both bounds are inclusive and the list order is kept; the loss calculation treats
            // the first and last elements of this array as the span ends.
            var connectorsWithinSpan =  _vscoutElements
                .OfType<TConnectorViewModel>()
                .Where(c => _span.BeginIndex <= c.Index && c.Index <= _span.EndIndex)
                .ToArray();
            
            var res = new SpanTotalItem[wavelengths.Length];
            
            for (var i = 0; i < wavelengths.Length; ++i)
            {
                var w = wavelengths[i];
                var events = connectorsWithinSpan.SelectMany(c => c.Events.Where(e => e.Wavelength == w)).ToArray();
                
                var spanLength = CalculateSpanLength(events);
                var latency = CalculateSpanLatency(w, spanLength);

                var spanTotalOrl = CalculateSpanTotalOrl(events, w);
                var spanTotalLoss = CalculateSpanTotalLoss(connectorsWithinSpan, w);

                var item = new SpanTotalItem
                {
                    Wavelength = w,
                    Length = spanLength,
                    Latency = latency * 1000, // to milliseconds
                    Orl = spanTotalOrl,
                    Loss = spanTotalLoss
                };

                res[i] = item;
            }

            return res;
        }

        /// <summary>
        /// Interior connectors add their event losses; the first and last add theirs, plus the
        /// compensated loss, only when the span flag includes them. Every connector but the first
        /// adds its section loss. Example with both flags off, event losses 0.3, 0.5 and 0.2, and
        /// section losses 1.0 and 2.0 on the second and third: 0.5 + 1.0 + 2.0 = 3.5. A single
        /// connector takes only the begin branch.
        /// </summary>
        private double CalculateSpanTotalLoss(TConnectorViewModel[] connectorsWithinSpan, int w)
        {
            var totalSpanLoss = 0d;
            
            for (var ci = 0; ci < connectorsWithinSpan.Length; ++ci)
            {
                var events = connectorsWithinSpan[ci].Events.Where(e => e.Wavelength == w).ToArray();
                double compensatedLoss = 0;
                if (ci != 0 && ci != connectorsWithinSpan.Length - 1)
                {
                    compensatedLoss = events.Sum(e => e.Loss ?? 0);
                }
                else if (ci == 0 && _span.IncludeBeginEvent)
                {
                    compensatedLoss = _span.BeginCompensatedLoss + events.Sum(e => e.Loss ?? 0);
                }
                else if (ci == connectorsWithinSpan.Length - 1 && _span.IncludeEndEvent)
                {
                    compensatedLoss = _span.EndCompensatedLoss + events.Sum(e => e.Loss ?? 0);
                }

                var sectionLoss = ci == 0 ? 0 : events.Sum(e => e.SectionLoss ?? 0);
                totalSpanLoss += compensatedLoss + sectionLoss;
            }

            return totalSpanLoss;
        }

        private double CalculateSpanTotalOrl(TEventViewModel[] events, int w)
        {
            var sourceTrace = _sourceTraces?.FirstOrDefault(st => st.Wavelength == w);
            if (sourceTrace is null)
            {
                return 0;
            }

            // Rayleigh backscatter needs at least one section between two events.
            if (events.Length < 2)
            {
                return 0;
            }

            // Dividing a dB attenuation by this constant turns it into a natural-log coefficient.
            var e = 10 * Math.Log10(Math.E); // 4.3429448190325175
            
            var smallBeta = sourceTrace.BackscatteringCoeff;
            var spanRefractiveIndex = sourceTrace.RefractiveIndex;
            // Converts the backscatter coefficient from dB to linear and scales it.
            var A = Math.Pow(10, 0.1 * smallBeta) * 1e9;

            var entries = new OrlEntry[events.Length];
            var e0 = events[0];
            entries[0] = new OrlEntry
            {
                Beta = e0.Loss ?? 0,
                Reflective = e0.ReflectanceType != ReflectanceType.NotPresent,
                R = e0.Reflectance,
                D = 0,
                Alpha = 0,
                Gamma = e0.Loss ?? 0,
            };
            // D is the distance from the previous event, and Alpha is section loss per unit of D.
            // A missing section loss, a zero D or a non-positive result falls back to the default
            // attenuation.
            for (var eI = 1; eI < entries.Length; ++eI)
            {
                var prevEvent = events[eI - 1];
                var curEvent = events[eI];
                entries[eI] = new OrlEntry
                {
                    Beta = curEvent.Loss ?? 0,
                    Reflective = curEvent.ReflectanceType != ReflectanceType.NotPresent,
                    R = curEvent.Reflectance,
                    D = curEvent.Position - prevEvent.Position,
                };
                if (curEvent.SectionLoss.HasValue && Math.Abs(entries[eI].D) > 1e-9)
                {
                    entries[eI].Alpha = curEvent.SectionLoss.Value / entries[eI].D;
                }

                if (entries[eI].Alpha <= 0)
                {
                    entries[eI].Alpha = LinkMapSummaryCalculator.GetDefaultAttenuation(w, curEvent.Dwdm);
                }

                // Gamma is the loss accumulated from the first event through this one. Example:
                // Beta0 0.3, then D 2, Alpha 0.2 and Beta 0.5 give 0.3 + 0.4 + 0.5 = 1.2.
                var Gamma_curr = 0d;
                for (var i = 0; i <= eI; ++i)
                {
                    Gamma_curr += entries[i].Alpha * entries[i].D + entries[i].Beta;
                }

                entries[eI].Gamma = Gamma_curr;
            }
			
            // Turns the dB values into linear ones; non-reflective events get r = 0, so they add
            // nothing to the discrete sum.
            foreach (var entry in entries)
            {
                // alpha gal sectionLoss
                entry.a = entry.Alpha / e;
                entry.b = Math.Pow(10, 0.1 * entry.Beta);
                // betta gal Loss

                entry.r = entry.Reflective ? Math.Pow(10, 0.1 * entry.R) : 0;
                entry.y = Math.Pow(10, 0.1 * entry.Gamma);
            }
            
            var rayleigh = 0d;
            // Each section contributes (1 - e^(-2aD)) / (a·y²), with y taken from the previous
            // entry, which is the loss up to the start of the section.
            for (var i = 1; i < events.Length; ++i)
            {
                var step = entries[i];
                var oldStep = entries[i-1];
                var e_2aD = Math.Exp(-2 * step.a * step.D);

                var sqr = oldStep.y * oldStep.y;
                var z = (1 - e_2aD) / (sqr * step.a);
                
                rayleigh += z;
            }
            rayleigh = rayleigh * A * spanRefractiveIndex / 299792.458;
            // Each reflection is weighted by its own loss squared over the cumulative loss
            // squared.
            var discrete = entries.Sum(t => t.r * t.b * t.b / (t.y * t.y));
            var orl = -10 * Math.Log10(rayleigh + discrete); // not logRayleigh + logDiscrete
            return orl;
        }

        private double CalculateSpanLatency(int w, double spanLength)
        {
            var sourceTrace = _sourceTraces?.FirstOrDefault(st => st.Wavelength == w);
            if (sourceTrace is null)
            {
                return 0;
            }
            
            // Example: length 10 with index 1.4682 gives 10 / 204190.5 ≈ 4.9e-5, or about 0.049 ms
            // after the caller's scaling.
            if (spanLength > 0)
            {
                var index = sourceTrace.RefractiveIndex;
                // full time to pass the span
                var lightSpeed = 299792.458 / index;
                var latency = spanLength / lightSpeed;
                return latency;
            }

            return 0;
        }

        private static double CalculateSpanLength(TEventViewModel[] events)
        {
            // Max minus min position, e.g. positions 1.2, 5.0 and 3.4 give 3.8. With no events,
            // DefaultIfEmpty makes both 0, so the length is 0.
            return events.Select(e => e.Position).DefaultIfEmpty().Max() - events.Select(e => e.Position).DefaultIfEmpty().Min();
        }
        
        /// <summary>
        /// Holds the dB quantities for one event, with lower-case fields as their linear
        /// counterparts. It is a class so the foreach loop can fill those fields in place.
        /// </summary>
        private class OrlEntry
        {
            public double Beta;
            public bool Reflective;

            public double R;
            public double D;
            public double Alpha;

            public double Gamma;
            public double a;

            public double b;

            public double r;
            public double y;
        }
    }
}
