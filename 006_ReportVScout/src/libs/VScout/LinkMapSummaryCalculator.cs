/*
 * Computes one summary row per wavelength for a link-map span: length, latency, optical return
 * loss (ORL) and total loss. Calculate takes the distinct wavelengths from every connector's
 * events in ascending order. It keeps the connectors whose Index lies within the span bounds,
 * inclusive. For each wavelength it passes the matching in-span events, or the in-span connectors,
 * to four helpers. Latency and ORL need a source trace with the same wavelength and return 0
 * without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerWeb.ViewModels.VScout
{
    public class LinkMapSummaryCalculator<TConnectorViewModel, TEventViewModel>
        where TConnectorViewModel : IVScoutOrdinaryConnector<TEventViewModel>
        where TEventViewModel : IVScoutEvent
    {
        /// <summary>
        /// Per-event working values for the ORL sum. Beta is the event loss and R its reflectance.
        /// D is the distance from the previous event, Alpha the section attenuation per unit
        /// distance and Gamma the cumulative loss. The lower-case fields hold their linear forms,
        /// filled in once all entries exist.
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
        
        private readonly LinkMapSpan _span;
        private readonly IList<IVScoutElement> _vscoutElements;
        private readonly IList<ApiLinkMapSourceTrace> _sourceTraces;

        public LinkMapSummaryCalculator(LinkMapSpan span, IList<IVScoutElement> vScoutElements, IList<ApiLinkMapSourceTrace> sourceTraces)
        {
            _span = span;
            _vscoutElements = vScoutElements;
            _sourceTraces = sourceTraces;
        }
        
        public SpanTotalItem[] Calculate()
        {
            // Wavelengths come from all connectors, not only in-span ones, so a wavelength with no
            // in-span events still gets a row, with zero length.
            var wavelengths = _vscoutElements.OfType<TConnectorViewModel>().SelectMany(c => c.Events.Select(e => e.Wavelength)).Distinct().OrderBy(w => w).ToArray();
            // The filter keeps the element order, and CalculateSpanTotalLoss treats the first and
            // last kept connectors as the span's begin and end.
            var connectorsWithinSpan = _vscoutElements.OfType<TConnectorViewModel>().Where(c => _span.BeginIndex <= c.Index && c.Index <= _span.EndIndex).ToArray();

            var items = new SpanTotalItem[wavelengths.Length];
            for (var i = 0; i < wavelengths.Length; i++)
            {
                var w = wavelengths[i];
                
                var eventsWithinSpan = connectorsWithinSpan.SelectMany(c => c.Events.Where(e => e.Wavelength == w)).ToArray();
                var length = CalculateSpanLength(eventsWithinSpan);
                var latency = CalculateSpanLatency(w, length);
                var orl = CalculateSpanTotalOrl(eventsWithinSpan, w);
                var loss = CalculateSpanTotalLoss(connectorsWithinSpan, w);

                var item = new SpanTotalItem
                {
                    Wavelength = w,
                    Length = length,
                    Latency = latency * 1000, // to ms
                    Orl = orl,
                    Loss = loss,
                };

                items[i] = item;
            }
            
            return items;
        }

        /// <summary>
        /// Each inner connector adds its event loss. The first and last connectors add theirs, plus
        /// the compensated loss, only when the span includes that end. For example, with event
        /// losses 0.3/0.5/0.2, section losses 0.1/0.4/0.6, begin included with 0.05 and end
        /// excluded: 0.35 + 0.9 + 0.6 = 1.85.
        /// </summary>
        private double CalculateSpanTotalLoss(TConnectorViewModel[] connectorsWithinSpan, int w)
        {
            double totalLoss = 0;
            
            for (var index = 0; index < connectorsWithinSpan.Length; index++)
            {
                var c = connectorsWithinSpan[index];
                
                var eventsWithinSpan = c.Events.Where(e => e.Wavelength == w).ToArray();

                var connectorOrEventLoss = 0.0;
                // With a single connector, index 0 is both first and last; the begin branch wins
                // when included, else the end branch may apply.
                if (index != 0 && index != connectorsWithinSpan.Length - 1)
                {
                    // Inner connector
                    connectorOrEventLoss = eventsWithinSpan.Sum(e => e.Loss ?? 0);
                }
                else if (index == 0 && _span.IncludeBeginEvent)
                {
                    // Begin connector is included
                    connectorOrEventLoss = _span.BeginCompensatedLoss + eventsWithinSpan.Sum(e => e.Loss ?? 0);
                }
                else if (index == connectorsWithinSpan.Length - 1 && _span.IncludeEndEvent)
                {
                    // End connector is included
                    connectorOrEventLoss = _span.EndCompensatedLoss + eventsWithinSpan.Sum(e => e.Loss ?? 0);
                }

                // A connector's section loss covers the fiber leading into it, so the first
                // connector's section, which lies before the span, is left out.
                var sectionLossSum = index == 0 ? 0 : eventsWithinSpan.Sum(e => e.SectionLoss ?? 0);

                totalLoss += connectorOrEventLoss + sectionLossSum;
            }

            return totalLoss;
        }

        /// <summary>
        /// Sums the linear backscatter from each fiber section and the discrete reflections, each
        /// weighted by the round-trip loss before it, then converts the total to dB. It returns 0
        /// with no trace or fewer than two events.
        /// </summary>
        private double CalculateSpanTotalOrl(TEventViewModel[] events, int w)
        {
            var sourceTrace = _sourceTraces?.FirstOrDefault(st => st.Wavelength == w);
            if (sourceTrace == null)
            {
                return 0;
            }

            if (events.Length < 2)
            {
                return 0;
            }

            // This factor, about 4.343, converts a dB-per-distance attenuation into a natural-log
            // coefficient.
            var logE = 10 * Math.Log10(Math.E);
            var backscatteringCoeff = sourceTrace.BackscatteringCoeff;
            var refractiveIndex = sourceTrace.RefractiveIndex;
            // The backscattering coefficient in dB is made linear and scaled by 1e9.
            var k = Math.Pow(10, backscatteringCoeff * 0.1) * 1e9;

            var entries = new OrlEntry[events.Length];
            var firstEvent = events[0];
            // The first event has no preceding section, so its cumulative loss is just its own
            // loss.
            entries[0] = new OrlEntry
            {
                Beta = firstEvent.Loss ?? 0,
                Reflective = firstEvent.ReflectanceType != ApiLinkMapReflectanceType.None,
                R = firstEvent.Reflectance,
                D = 0,
                Alpha = 0,
                Gamma = firstEvent.Loss ?? 0,
            };

            for (var index = 1; index < entries.Length; index++)
            {
                var f = events[index - 1];
                var e = events[index];

                entries[index] = new OrlEntry
                {
                    Beta = e.Loss ?? 0,
                    Reflective = e.ReflectanceType != ApiLinkMapReflectanceType.None,
                    R = e.Reflectance,
                    D = e.Position - f.Position,
                };

                // The distance check keeps a zero-length section from dividing by zero; Alpha then
                // stays 0 and the default is used.
                if (e.SectionLoss.HasValue && Math.Abs(entries[index].D) > 1e-9)
                {
                    entries[index].Alpha = e.SectionLoss.Value / entries[index].D;
                }

                // SectionLoss is default or invalid
                if (entries[index].Alpha <= 0)
                {
                    entries[index].Alpha = LinkMapSummaryCalculator.GetDefaultAttenuation(w, e.Dwdm);
                }

                // Gamma sums Alpha*D + Beta over all entries up to this one, including its own
                // loss. For example, Beta0 = 0.5, then D = 2, Alpha = 0.35 and Beta = 0.3 give 0.5
                // + 0.7 + 0.3 = 1.5.
                double accumulated = 0;
                for (var j = 0; j <= index; j++)
                {
                    accumulated += entries[j].Alpha * entries[j].D + entries[j].Beta;
                }
                entries[index].Gamma = accumulated;
            }

            
            foreach (var entry in entries)
            {
                entry.a = entry.Alpha / logE;
                entry.b = Math.Pow(10, 0.1 * entry.Beta);
                // Events without a reflectance type add no reflected power.
                entry.r = entry.Reflective ? Math.Pow(10, 0.1 * entry.R) : 0;
                entry.y = Math.Pow(10, 0.1 * entry.Gamma);
            }

            var sum1 = 0.0;
            for (var i = 1; i < events.Length; i++)
            {
                var cEntry = entries[i];
                var bEntry = entries[i - 1];

                // (1 - e^(-2aD)) / a integrates the round-trip decay along the section. It is
                // divided by the squared linear loss accumulated up to the section start.
                var s1 = (1 - Math.Exp(-2 * cEntry.a * cEntry.D)) / (bEntry.y * bEntry.y * cEntry.a);
                sum1 += s1;
            }

            // Scales the section sum by the backscatter factor and by the refractive index over
            // the speed of light in km/s.
            sum1 *= k * refractiveIndex / 299792.458;
            // Because y already includes the event's own loss, b²/y² leaves only the round-trip
            // loss before the reflecting event.
            var sum2 = entries.Sum(t => t.r * t.b * t.b / (t.y * t.y));
            // The negative log turns the returned fraction into a positive ORL; more reflected
            // power gives a smaller value.
            return -10 * Math.Log10(sum1 + sum2);
        }

        /// <summary>
        /// Latency is length divided by the group speed c/n. For example, 10 km with n = 1.4682
        /// gives about 204,190 km/s, so about 4.9e-5 s, shown as 0.049 ms after Calculate scales
        /// it.
        /// </summary>
        private double CalculateSpanLatency(int w, double spanLength)
        {
            var sourceTrace = _sourceTraces?.FirstOrDefault(st => st.Wavelength == w);
            if (sourceTrace != null && spanLength > 0)
            {
                var refractiveIndex = sourceTrace.RefractiveIndex;
                var k = 299792.458 / refractiveIndex;
                return spanLength / k;
            }
            
            return 0;
        }

        private static double CalculateSpanLength(TEventViewModel[] eventsWithinSpan)
        {
            // The length is the span between the farthest and nearest event positions.
            // DefaultIfEmpty makes an empty set yield 0 - 0 instead of throwing.
            return eventsWithinSpan.Select(e => e.Position).DefaultIfEmpty().Max() - eventsWithinSpan.Select(e => e.Position).DefaultIfEmpty().Min();
        }
    }

    /// <summary>
    /// Calculate fills the wavelength and values here but does not assign the IsValid flags.
    /// </summary>
    public class SpanTotalItem
    {
        public int Wavelength { get; set; }
        public double Length { get; set; }
        public bool IsValidLength { get; set; }
        public double Loss { get; set; }
        public bool IsValidLoss { get; set; }
        public double Orl { get; set; }
        public bool IsValidOrl { get; set; }
        public double Latency { get; set; }
    }
}
