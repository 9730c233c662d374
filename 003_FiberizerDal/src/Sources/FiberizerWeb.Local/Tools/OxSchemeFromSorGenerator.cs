/*
 * Turns parsed SOR trace data into a linear scheme: an OTDR, then, for each key event after the
 * first, a fiber for the event's lead-in segment and a connector for the event itself. Ids come
 * consecutively from _nextElementId, which GetOxScheme resets. Connections are then derived purely
 * from that counter, so each call produces the same numbering.
 */
using System;
using System.Collections.Generic;
using Brasazo.SorExaminer.DomainModel.Sor;
using SchemeEditorShared.V2;

namespace FiberizerWeb.Site.Tools
{
    public class OxSchemeFromSorGenerator
    {
        private const int FirstElementId = 1;
        private readonly SorData _sorData;
        private readonly WavelengthRange _wavelengthRange;
        private int _nextElementId;

        public OxSchemeFromSorGenerator(SorData sorData)
        {
            if (sorData == null)
                throw new ArgumentNullException(nameof(sorData));

            _sorData = sorData;
            _wavelengthRange = WavelengthRange.NewExact(sorData.NominalWavelength);
        }
        
        public Scheme GetOxScheme()
        {
            _nextElementId = FirstElementId;

            // Elements must be initialized before Connections, because CreateConnections reads the
            // counter that CreateElements advances; object initializers run in source order.
            return new Scheme {Elements = CreateElements(), Connections = CreateConnections()};
        }

        List<SchemeElement> CreateElements()
        {
            var elements = new List<SchemeElement>();

            elements.Add(new Otdr { Id = _nextElementId++ });

            foreach (var ev in _sorData.KeyEvents)
            {
                // The first event yields no elements, and CreateFiber would reject it.
                if (ev.Index == 0) continue;

                elements.Add(CreateFiber(ev));
                elements.Add(CreateConnector(ev));
            }

            return elements;
        }

        List<SchemeConnection> CreateConnections()
        {
            var connections = new List<SchemeConnection>();

            // For example, two events give OTDR 1, fiber 2, connector 3, fiber 4, connector 5 and
            // a counter of 6, so the links are 1-2, 2-3, 3-4 and 4-5. Only connector-to-fiber
            // links (odd i above 1) carry output port 0; the rest leave it null. With no events,
            // the loop adds nothing.
            for (var i = 1; i < _nextElementId - 1; i++)
            {
                var isFiberConnectorConnection = i % 2 == 1 && i != 1;
                connections.Add(new SchemeConnection
                {
                    FromElement = i,
                    ToElement = i + 1,
                    OutputPort = isFiberConnectorConnection ? (int?)0 : null
                });
            }

            return connections;
        }

        Fiber CreateFiber(MyEvent ev)
        {
            if (ev.Index == 0)
                throw new ArgumentException("Cannot create a fiber for the first event");

            var fiber = new Fiber
            {
                Id = _nextElementId++,
                Length = ev.LeadInSegmentLength.ToLen(_sorData.RefractionIndex).Value,
                Parameters =
                {
                    [_wavelengthRange] = new Fiber.WavelengthParameters
                    {
                        Attenuation = ev.LeadInFiberAttenuationCoefficient.ToDbByKm(_sorData.RefractionIndex).Value,
                        RefractiveIndex = _sorData.RefractionIndex,
                        BackscatterCoefficient = _sorData.BackscatterCoefficient.Value
                    }
                }
            };

            return fiber;
        }

        Connector CreateConnector(MyEvent ev)
        {
            var connector = new Connector
            {
                Id = _nextElementId++,
                Name = ev.Comment,
                NumberOfOutputPorts = 1
            };
            var parameters = connector.AddSupportedWavelengthRange(_wavelengthRange);
            // Reflectance is negated into return loss, so -45 becomes 45; a non-reflective event
            // gets infinite return loss.
            parameters.ReturnLoss = ev.IsReflective ? -ev.EventReflectance.Value : double.PositiveInfinity;
            parameters.ExcessLoss = GetSpliceLoss(ev);
            return connector;
        }

        /// <summary>
        /// Returns zero when the event's loss cannot be calculated, the trace's end-of-fiber
        /// threshold for a valid end-of-fiber event, and otherwise the measured event loss.
        /// </summary>
        double GetSpliceLoss(MyEvent ev)
        {
            if (!ev.IsLossCalculable)
            {
                return 0;
            }
            else if (ev.IsEndOfFiber && ev.IsValid)
            {
                return _sorData.EndOfFiberThreshold.Value;
            }
            else
            {
                return ev.EventLoss.Value;
            }

        }
    }
}
