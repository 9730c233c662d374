/*
 * Turns link map view models into ApiLinkMap objects for the API. One overload builds a fresh map
 * with parameters and source traces sorted by wavelength. The other starts from the map that the
 * second view model returns and replaces only its nodes and span parameters. Both call
 * ConvertToNodes, which turns an ordered list of connectors and fibers into one node per
 * connector. For each later connector, section length and loss are taken from the nearest
 * preceding fiber's parameter with the same wavelength.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerWeb.Shared.DocumentManagement.Documents
{
    internal static class ToApiLinkMapConverter
    {
        /// <summary>
        /// Builds the whole map from the view model. VScoutParameters is read without a null check,
        /// so it must be set. A null SourceTraces stays null because of the null-conditional call;
        /// otherwise the traces are sorted by wavelength, as the parameters are.
        /// </summary>
        internal static ApiLinkMap Convert(LinkMapViewModel linkMapViewModel)
        {
            var nodes = ConvertToNodes(linkMapViewModel.VScoutElements);
            var apiLinkMap = new ApiLinkMap
                                 {
                                     Extras = new object(),
                                     Nodes = nodes,
                                     Parameters = linkMapViewModel.VScoutParameters.OrderBy(p => p.Wavelength).
                                                 Select(p => new ApiLinkMapParameters
                                                                 {
                                                                     Wavelength = p.Wavelength,
                                                                     BackscatteringCoeff = p.BackscatteringCoeff,
                                                                     RefractiveIndex = p.RefractiveIndex
                                                                 }).ToList(), 
                                     PonSplitterRatio = linkMapViewModel.PonSplitterRatio,
                                     SourceTraces = linkMapViewModel.SourceTraces?.OrderBy(st => st.Wavelength).ToList()
                                 };
            return apiLinkMap;
        }

        /// <summary>
        /// Apart from Nodes and SpanParameters, every field comes unchanged from the map returned
        /// by GetCopyOfApiLinkMap.
        /// </summary>
        internal static ApiLinkMap Convert(LinkMapViewModel2 linkMapViewModel2)
        {
            var apiLinkMap = linkMapViewModel2.GetCopyOfApiLinkMap();
            var nodes = ConvertToNodes(linkMapViewModel2.VScoutElements);
            apiLinkMap.Nodes = nodes;
            apiLinkMap.SpanParameters = ConvertSpan(linkMapViewModel2.Span2);
            return apiLinkMap;
        }

        /// <summary>
        /// Each span index string has the form "index-subIndex"; for example "3-1" gives index 3
        /// and sub-index 1. A string without '-' yields a one-element array, so reading part [1]
        /// throws IndexOutOfRangeException. A non-numeric part makes int.Parse throw
        /// FormatException.
        /// </summary>
        private static ApiLinkMapSpanParameters ConvertSpan(LinkMapSpanViewModel span2)
        {
            // Splitting happens at every '-', so only the first two parts are read and any further
            // parts are ignored.
            var beginIndexParts = span2.SpanBeginIndex.Split(new[] {'-'});
            var endReverseIndexParts = span2.SpanEndReverseIndex.Split(new[] {'-'});

            return new ApiLinkMapSpanParameters
                       {
                           BeginIndex = int.Parse(beginIndexParts[0]),
                           BeginSubIndex = int.Parse(beginIndexParts[1]),
                           BeginCompensatedLoss = span2.SpanBeginCompensatedLoss,
                           BeginIncludesEventLoss = span2.SpanBeginIncludeEventLoss,
                           EndIndex = int.Parse(endReverseIndexParts[0]),
                           EndSubIndex = int.Parse(endReverseIndexParts[1]),
                           EndIncludesEventLoss = span2.SpanEndIncludeEventLoss
                       };
        }

        /// <summary>
        /// Element 0 must be a connector, because of the hard cast, and the collection must not be
        /// empty. The first connector is handled apart because no fiber precedes it. All of its
        /// events are kept, with SectionLength fixed at 0.0 and SectionLoss taken from the event
        /// itself.
        /// </summary>
        private static List<ApiLinkMapNode> ConvertToNodes(ObservableCollection<IVScoutElement> vScoutElements)
        {
            var vsc = (VScoutConnectorViewModel)vScoutElements[0];
            var connectorType = ConnectorTypeHelper.ConvertToString(vsc.Type);
            var connectorTypes = new List<string> { connectorType };
            // A node gets the extra merged-event type when at least one event has merged
            // sub-events. A null Merged list counts as zero in this check.
            if (vsc.Events.Any(e => (e.Merged?.Count ?? 0) > 0))
            {
                connectorTypes.Add(ConnectorTypeHelper.ConvertToString(ConnectorType.MergedEvent));
            }
            // Events are ordered by wavelength. Each event's merged sub-events are ordered by
            // position and take the parent event's Wavelength as their PreciseWavelength. An empty
            // Merged list becomes null in the output.
            var node = new ApiLinkMapNode
                           {
                               Comment = vsc.Comment,
                               Events = vsc.Events.OrderBy(e => e.Wavelength).Select(e => new ApiLinkMapEvent
                                                                                              {
                                                                                                  Level = e.Level,
                                                                                                  Loss = e.Loss,
                                                                                                  Merged = e.Merged.Count == 0 ? null : e.Merged.OrderBy(me => me.Position).Select(me => new ApiLinkMapMergedEvent
                                                                                                                                                                             {
                                                                                                                                                                                 Level = me.Level,
                                                                                                                                                                                 Loss = me.Loss,
                                                                                                                                                                                 Position = me.Position,
                                                                                                                                                                                 Reflectance = me.Reflectance,
                                                                                                                                                                                 ReflectanceType = me.ReflectanceType,
                                                                                                                                                                                 PreciseWavelength = e.Wavelength,
                                                                                                                                                                                 SectionLength = me.SectionLength,
                                                                                                                                                                                 SectionLoss = me.SectionLoss,
                                                                                                                                                                                 ThresholdsCheckResult = me.ThresholdsCheckResult
                                                                                                                                                                             }).ToList(),
                                                                                                  Position = e.Position,
                                                                                                  PreciseWavelength = e.PreciseWavelength,
                                                                                                  Reflectance = e.Reflectance,
                                                                                                  ReflectanceType = e.ReflectanceType,
                                                                                                  SectionLength = 0.0,
                                                                                                  SectionLoss = e.SectionLoss,
                                                                                                  ThresholdsCheckResult = e.ThresholdsCheckResult,
                                                                                                  Wavelength = e.Wavelength
                                                                                              }).ToList(),
                               Type = connectorType,
                               Types = connectorTypes
                           };
            // The splitter ratio is applied only to connectors marked as splitters.
            if (vsc.IsSplitter)
            {
                SplitterRatioHelper.SetSplitterRatio(node, vsc.SplitterRatio);
            }
            // The capacity is an upper bound, since fibers never produce a node.
            var apiLinkMapNodes = new List<ApiLinkMapNode>(vScoutElements.Count) { node };

            // Elements that are not connectors yield no node here. The output therefore holds one
            // node per connector, in list order.
            for (var i = 1; i < vScoutElements.Count; i++)
            {
                vsc = vScoutElements[i] as VScoutConnectorViewModel;
                if (vsc != null)
                {
                    connectorType = ConnectorTypeHelper.ConvertToString(vsc.Type);
                    connectorTypes = new List<string> { connectorType };
                    if (vsc.Events.Any(e => (e.Merged?.Count ?? 0) > 0))
                    {
                        connectorTypes.Add(ConnectorTypeHelper.ConvertToString(ConnectorType.MergedEvent));
                    }

                    // Walks back to the nearest fiber before this connector, stopping at index 0.
                    // For example, with elements [C0, F1, C2, C3] and i = 3, the walk passes C2
                    // and stops at F1. If no fiber exists between index 1 and i-1, the walk lands
                    // on element 0, which is a connector, and the cast below throws
                    // InvalidCastException.
                    var prevFiberIndex = i - 1;
                    while (prevFiberIndex > 0 && !(vScoutElements[prevFiberIndex] is VScoutFiberViewModel))
                    {
                        prevFiberIndex--;
                    }
                    var prevVsf = (VScoutFiberViewModel)vScoutElements[prevFiberIndex];

                    // An event is kept only when the preceding fiber has a parameter with an equal
                    // wavelength. Events with no match are dropped, so a node can end up with
                    // fewer events than its connector, or none.
                    var events = new List<ApiLinkMapEvent>(vsc.Events.Count);
                    foreach (var veve in vsc.Events.OrderBy(e => e.Wavelength))
                    {
                        foreach (var vfp in prevVsf.FiberParameters)
                        {
                            if (vfp.Wavelength == veve.Wavelength)
                            {
                                events.Add(new ApiLinkMapEvent
                                               {
                                                   Level = veve.Level,
                                                   Loss = veve.Loss,
                                                   Merged = veve.Merged.Count == 0 ? null : veve.Merged.OrderBy(me => me.Position).Select(me => new ApiLinkMapMergedEvent
                                                                                                                                                    {
                                                                                                                                                        Level = me.Level,
                                                                                                                                                        Loss = me.Loss,
                                                                                                                                                        Position = me.Position,
                                                                                                                                                        Reflectance = me.Reflectance,
                                                                                                                                                        ReflectanceType = me.ReflectanceType,
                                                                                                                                                        PreciseWavelength = veve.Wavelength,
                                                                                                                                                        SectionLength = me.SectionLength,
                                                                                                                                                        SectionLoss = me.SectionLoss,
                                                                                                                                                        ThresholdsCheckResult = me.ThresholdsCheckResult
                                                                                                                                                    }).ToList(),
                                                   Position = veve.Position,
                                                   PreciseWavelength = veve.PreciseWavelength,
                                                   Reflectance = veve.Reflectance,
                                                   ReflectanceType = veve.ReflectanceType,
                                                   SectionLength = vfp.SectionLength,
                                                   SectionLoss = vfp.SectionLoss,
                                                   Wavelength = veve.Wavelength,
                                                   ThresholdsCheckResult = veve.ThresholdsCheckResult
                                               });
                                // Only the first matching fiber parameter is used. Without the
                                // break, a fiber listing the same wavelength twice would add the
                                // event twice.
                                break;
                            }
                        }
                    }
                    // Unlike the first node, this one takes SectionLength and SectionLoss from the
                    // fiber parameter instead of from the event.
                    node = new ApiLinkMapNode
                               {
                                   Comment = vsc.Comment,
                                   Events = events,
                                   Type = connectorType,
                                   Types = connectorTypes
                               };
                    if (vsc.IsSplitter)
                    {
                        SplitterRatioHelper.SetSplitterRatio(node, vsc.SplitterRatio);
                    }
                    apiLinkMapNodes.Add(node);
                }
            }

            return apiLinkMapNodes;
        }
    }
}
