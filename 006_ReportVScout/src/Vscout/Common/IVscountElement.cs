/*
 * Declares what every VScout element exposes: its position on the link, flags for being outside
 * its span, selection state, and rule-based validation.
 */
using System.Collections.Generic;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public interface IVScoutElement
    {
        int Index { get; set; }
        LinkMapSpan Span { get; set; }
        double DistanceKm { get; set; }
        bool OutOfSpan { get; }
        bool OutOfSpan2 { get; set; }
        bool IsValid { get; }
        bool IsSelected { get; set; }
        /// <summary>
        /// Checks the element against the given settings and returns a list of integers.
        /// </summary>
        List<int> Validate(IVscoutValidationSettings settings);
    }
}
