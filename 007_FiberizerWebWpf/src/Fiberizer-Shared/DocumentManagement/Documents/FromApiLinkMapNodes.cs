/*
 * Turns an ordered list of API link-map nodes into a flat list of view-model elements in which
 * fibers and connectors alternate. Convert creates a single-use instance. Its _result list is both
 * the output and the state that GetCorrespondingEventBefore searches backwards while fibers are
 * built. For each node, a fiber from the previous element is added, then the node's connector.
 * After that, each merged point of the chosen event becomes its own connector, preceded by its own
 * fiber, so the chain carries on from the last merged point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerWeb.Shared.DocumentManagement.Documents
{
    internal class FromApiLinkMapNodes
    {
        internal static List<IVScoutElement> Convert(List<ApiLinkMapNode> nodes)
        {
            return new FromApiLinkMapNodes(nodes).ConvertInternal(nodes);
        }

        private FromApiLinkMapNodes(List<ApiLinkMapNode> nodes)
        {
            // Twice the node count fits one fiber plus one connector per node; merged points can
            // go past this, and the list then grows.
            _result = new List<IVScoutElement>(nodes.Count * 2);
        }
        private List<IVScoutElement> ConvertInternal(List<ApiLinkMapNode> nodes)
        {
            // Holds the element the next fiber starts from; it is null for the first node, so no
            // fiber comes before the first connector.
            IVScoutConnector previousConnector = null;
            foreach (var n in nodes)
            {
                var connectorVm = (VScoutConnectorViewModel)CreateConnector(n);

                // The fiber is built before connectorVm joins _result. That way the backward
                // search finds the previous connector's events and not this connector's own, which
                // would give zero section lengths.
                if (previousConnector != null)
                    _result.Add((IVScoutElement)CreateFiber(connectorVm, previousConnector, n));
                previousConnector = connectorVm;
                
                _result.Add((IVScoutElement)connectorVm);

                // For each connector + begining, find the merged points 2 - "fibre"
                var sourceE = n.Events.Where(e => e.Merged != null)
                                      .OrderByDescending(x => x.Wavelength)
                                      .FirstOrDefault();

                // Only the highest-wavelength event with a Merged list is used; for example, if
                // events at 1310 and 1550 both carry merged points, only the 1550 ones are added.
                if (sourceE != null) 
                {
                    connectorVm.MergedEventCount = sourceE.Merged.Count;
                    foreach (var sourceMe in sourceE.Merged)
                    {
                        // Reflectance stays null when its type is Unknown. A missing Wavelength
                        // falls back to PreciseWavelength cut to an integer, so 1550.7 becomes
                        // 1550.
                        var vm = new VScoutMergedConnectorViewModel()
                        {
                            DistanceKm = sourceMe.Position,
                            Reflectance = sourceMe.ReflectanceType == ApiLinkMapReflectanceType.Unknown ? (double?)null : sourceMe.Reflectance,
                            Loss = sourceMe.Loss,
                            Level = sourceMe.Level,
                            Type = ConnectorType.MergedEvent,
                            Wavelength = (int)(sourceMe.Wavelength ?? (int)sourceMe.PreciseWavelength),
                            ThresholdsCheckResult = sourceMe.ThresholdsCheckResult,
                            MergedEvent = sourceMe,
                        };
                            
                        var fromConnVm = vm;
                            
                        // The first merged point links to the node connector and each later one to
                        // the merged point before it. Moving previousConnector forward also makes
                        // the next node's fiber start here.
                        var lostFiberVm = CreateFiber(fromConnVm, previousConnector, n);

                        previousConnector = fromConnVm;

                        _result.Add(lostFiberVm);
                        _result.Add(fromConnVm);
                    }
                }
            }

            return _result;
        }

        /// <summary>
        /// Creates VScoutFiberViewModel and fills it with event data
        /// </summary>
        private VScoutFiberViewModel CreateFiber(IVScoutConnector connector, IVScoutConnector previousConnector, ApiLinkMapNode node)
        {
            var fiberVm = new VScoutFiberViewModel() { DistanceKm = connector.DistanceKm - previousConnector.DistanceKm, };

            var connectorVm = connector as VScoutConnectorViewModel;
            // A connector that is not a VScoutConnectorViewModel gets a fiber with its distance
            // only and no per-wavelength parameters.
            if (connectorVm == null) return fiberVm;
            
            // Builds one parameter per connector event. SectionLength is this event's Position
            // minus the Position of the nearest earlier connector event with the same wavelength,
            // or minus 0 if there is none; for example, 5.2 and 3.0 give 2.2. SectionLoss comes
            // from the node event with that wavelength, or 0.
            var tuples = connectorVm.Events
                .Select(e => new { e, eventBefore = this.GetCorrespondingEventBefore(e.Wavelength) })
                .Select(x => new
                {
                    sourceEvent = node.Events.FirstOrDefault(e1 => e1.Wavelength == x.e.Wavelength),
                    x.e, x.eventBefore,
                })
                .Select(a => new VScoutFiberParameterViewModel()
                    {
                        Wavelength = a.e.Wavelength,
                        SectionLength = a.e.Position - (a.eventBefore?.Position ?? 0),
                        SectionLoss = a.sourceEvent?.SectionLoss ?? 0,
                        ThresholdsCheckResult = a.e.ThresholdsCheckResult,
                    }
                    .Init()
                );

            // The query runs lazily here, so the backward search reads _result as it stands at
            // this moment.
            foreach (var t in tuples)    
            {
                fiberVm.FiberParameters.Add(t);
            }
            return fiberVm;
        }

        /// <summary>
        /// Walks _result from the end and returns the first event with a matching wavelength on the
        /// nearest connector view model, or null if there is none.
        /// </summary>
        private VScoutEventViewModel GetCorrespondingEventBefore(int wavelength)
        {
            for (var i = this._result.Count - 1; i >= 0; i--)    
            {
                var connectorVm = _result[i] as VScoutConnectorViewModel;
                if (connectorVm == null)
                    continue;
                foreach (var eventVm in connectorVm.Events)    
                {
                    if (eventVm.Wavelength == wavelength)
                        return eventVm;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Requires every node event to have a Wavelength, because Value throws on null. A null
        /// Merged list becomes an empty collection.
        /// </summary>
        private static IVScoutElement CreateConnector(ApiLinkMapNode node)
        {
            var result = new VScoutConnectorViewModel
            {
                Type = ConnectorTypeHelper.ParseString(node.Type),
                Comment = node.Comment,
                SplitterRatio = SplitterRatioHelper.ParseSplitterRatio(node),
                Events = new ObservableCollection<VScoutEventViewModel>(node.Events.Select(e => new VScoutEventViewModel()
                {
                    Wavelength = e.Wavelength.Value,
                    PreciseWavelength = e.PreciseWavelength,
                    Position = e.Position,
                    Loss = e.Loss,
                    Level = e.Level,
                    SectionLoss = e.SectionLoss,
                    Dwdm = e.Dwdm,
                    ReflectanceType = e.ReflectanceType,
                    Reflectance = e.Reflectance,
                    ThresholdsCheckResult = e.ThresholdsCheckResult,
                    Merged = new ObservableCollection<VScoutMergedEventViewModel>((e.Merged ?? new List<ApiLinkMapMergedEvent>()).Select(me => new VScoutMergedEventViewModel
                    {
                        Loss = me.Loss,
                        Level = me.Level,
                        Position = me.Position,
                        ReflectanceType = me.ReflectanceType,
                        Reflectance = me.Reflectance,
                        Wavelength = (int) (me.Wavelength ?? (int) me.PreciseWavelength),
                        ThresholdsCheckResult = me.ThresholdsCheckResult,
                        SectionLength = me.SectionLength,
                        SectionLoss = me.SectionLoss,
                    })),
                }))
            };
            return result.Init();
        }

        private readonly List<IVScoutElement> _result;
    }
}
