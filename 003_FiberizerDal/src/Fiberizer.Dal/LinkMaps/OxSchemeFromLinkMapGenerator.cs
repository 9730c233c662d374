/*
 * Builds a Scheme from an ApiLinkMap: an OTDR element, then a fiber and a connector for each node
 * after the first, and connections chaining each element to the next. GetOxScheme resets the
 * shared element-id counter and rebuilds the wavelength-to-parameters map, and both CreateElements
 * and CreateConnections read that shared state. Per-wavelength fiber and connector values come
 * from the node's event for that wavelength, or from the event with the nearest wavelength when
 * none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared.Utils;

using SchemeEditorShared.V2;

namespace Fiberizer.Dal.Utils
{
    public class OxSchemeFromLinkMapGenerator
    {
        const int FirstElementId = 1;

        readonly ApiLinkMap _linkMap;

        int _nextElementId;
        Dictionary<int, ApiLinkMapParameters> _wavelenMap;

        public OxSchemeFromLinkMapGenerator(ApiLinkMap linkMap)
        {
            if (linkMap == null)
            {
                throw new ArgumentNullException("linkMap");
            }
            _linkMap = linkMap;
        }

        public Scheme GetOxScheme()
        {
            _nextElementId = FirstElementId;
            // ToDictionary throws if two parameter entries share a wavelength.
            _wavelenMap = _linkMap.Parameters.ToDictionary(x => x.Wavelength);
            // Elements is initialized before Connections, which matters because CreateConnections
            // takes its range from the counter that CreateElements advanced.
            return new Scheme
            {
                Elements = CreateElements(),
                Connections = CreateConnections()
            };
        }

        List<SchemeElement> CreateElements()
        {
            var elements = new List<SchemeElement>(_linkMap.Nodes.Count*2 + 1);
            // With three nodes the ids are OTDR 1, fiber 2, connector 3, fiber 4, connector 5,
            // leaving the counter at 6.
            elements.Add(new Otdr {Id = _nextElementId++});
            elements.AddRange(_linkMap.Nodes
                .Skip(1)
                .SelectMany(node => new SchemeElement[] {CreateFiber(node), CreateConnector(node)}));

            return elements;
        }

        Fiber CreateFiber(ApiLinkMapNode node)
        {
            // Length comes from the node's lowest-wavelength event; the attenuation for each
            // wavelength is section loss over section length, so 0.7 over 2 gives 0.35.
            var fiber = new Fiber
            {
                Id = _nextElementId++,
                Length = GetNearestReferenceEvent(node).SectionLength
            };

            foreach (var wavelenEntry in _wavelenMap)
            {
                var wavelength = wavelenEntry.Key;
                var linkMapParams = wavelenEntry.Value;
                var eventForWavelength = GetEventFor(node, wavelength);

                fiber.Parameters[WavelengthRange.NewExact(wavelength)] = new Fiber.WavelengthParameters
                {
                    RefractiveIndex = linkMapParams.RefractiveIndex,
                    BackscatterCoefficient = linkMapParams.BackscatteringCoeff,
                    Attenuation = eventForWavelength.SectionLoss.Value/eventForWavelength.SectionLength
                };
            }
            return fiber;
        }

        Connector CreateConnector(ApiLinkMapNode node)
        {
            string nodeType = node.Type;
            var connector = new Connector
            {
                Id = _nextElementId++,
                Name = nodeType,
                NumberOfOutputPorts = nodeType.IsOneOf("OfficeSplitter", "SubscriberSplitter")
                    ? 2
                    : 1
            };

            foreach (var wavelenEntry in _wavelenMap)
            {
                var wavelength = wavelenEntry.Key;
                var eventForWavelength = GetEventFor(node, wavelength);
                var wavelengthParams = connector.AddSupportedWavelengthRange(WavelengthRange.NewExact(wavelength));
                // A reflectance of -45 gives a return loss of 45; events marked NoReflect get
                // positive infinity, and a missing loss counts as zero excess loss.
                wavelengthParams.ReturnLoss = eventForWavelength.ReflectanceType != ApiLinkMapReflectanceType.NoReflect
                    ? -eventForWavelength.Reflectance
                    : double.PositiveInfinity;
                wavelengthParams.ExcessLoss = eventForWavelength.Loss ?? 0;
            }
            return connector;
        }

        List<SchemeConnection> CreateConnections()
        {
            const int otdrPort = 0;
            var conns = new List<SchemeConnection>();
            // With the counter at 6 this links 1→2, 2→3, 3→4 and 4→5; only links starting at an
            // odd id from 3 on, which are the connectors, get output port 0, and the others leave
            // it null.
            for (var i = 1; i < _nextElementId - 1; i++)
            {
                bool otherInputPort = i%2 == 1 && i != 1;
                conns.Add(new SchemeConnection
                {
                    FromElement = i,
                    ToElement = i + 1,
                    OutputPort = otherInputPort ? otdrPort : (int?) null
                });
            }

            return conns;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ApiLinkMapEvent GetEventFor(ApiLinkMapNode node, int wavelength)
        {
            // SingleOrDefault throws if a node has two events with the same wavelength.
            return node.Events.SingleOrDefault(x => x.Wavelength == wavelength) ?? GetNearestReferenceEvent(node, wavelength);
        }

        static ApiLinkMapEvent GetNearestReferenceEvent(ApiLinkMapNode node, int wavelen = 0)
        {
            // A wavelength of 0 selects the event with the lowest wavelength.
            if (wavelen == 0)
            {
                return node.Events.OrderBy(x => x.Wavelength).First();
            }
            var distances = node.Events.Select(e => Math.Abs(e.Wavelength.Value - wavelen)).ToList();
            // Ties go to the earliest event; for events at 1310 and 1550 and a request of 1490,
            // the distances 180 and 60 pick the 1550 event.
            var eventFoundIndex = distances.IndexOf(distances.Min());
            return node.Events[eventFoundIndex];
        }
    }
}
