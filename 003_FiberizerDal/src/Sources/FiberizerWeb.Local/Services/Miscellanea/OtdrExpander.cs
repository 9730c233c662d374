/*
 * Splices an internal fiber and an optical connector between the scheme's one OTDR and the element
 * it links to. The caller sets Scheme and OtdrInnerFiberLengthMeters, then calls
 * GetResultingScheme. That method picks two unused ids, builds both elements from standard
 * catalogue entries through the data context and AutoMapper, and rewires the OTDR's connection.
 * The Scheme object is changed in place and also returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fiberizer.Dal;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using AutoMapper;
using SchemeEditorShared.V2;
using Otdr = SchemeEditorShared.V2.Otdr;

namespace FiberizerWeb.Site.Services.Miscellanea
{
    public class OtdrExpander
    {
        private readonly OxDataContext _oxDataContext;
        readonly string _otdrOpticalConnectorType;
        public Scheme Scheme { get; set; }
        public double OtdrInnerFiberLengthMeters { get; set; }

        public OtdrExpander(OxDataContext oxDataContext, string opticalConnectorType)
        {
            _oxDataContext = oxDataContext;

            // Only the last three characters are kept, lowercased; for example, "FC/APC" gives
            // "apc". A string shorter than three characters makes Substring throw.
            _otdrOpticalConnectorType = opticalConnectorType.Substring(opticalConnectorType.Length - 3, 3).ToLower(CultureInfo.InvariantCulture);
        }

        public Scheme GetResultingScheme()
        {
            // A length at or below 1e-5 m counts as zero, and the scheme is returned untouched.
            if (OtdrInnerFiberLengthMeters <= 1e-05) return Scheme;

            // Single throws unless the scheme holds exactly one OTDR, which also guarantees that
            // ids is non-empty for Max below.
            var otdr = Scheme.Elements.OfType<Otdr>().Single();

            var ids = new HashSet<int>(Scheme.Elements.Select(x => x.Id));

            // Candidates run from 0 to max+3, so at least two free ids always exist; for example,
            // ids {1,2,3} give candidates 0..6 and free ids 0 and 4.
            var freeIds = Enumerable.Range(0, ids.Max() + 4).Where(x => !ids.Contains(x)).Take(2).ToArray();


            var defaultFiber = CreateFiber(freeIds[0], OtdrInnerFiberLengthMeters / 1000);

            var opticalConnector = CreateConnectorOfType(_otdrOpticalConnectorType, freeIds[1]);

            return FirstGoesOtdrThenFiberThenConnector(otdr, defaultFiber, opticalConnector);
        }

        Scheme FirstGoesOtdrThenFiberThenConnector(Otdr otdr, Fiber defaultFiber, Connector connector)
        {
            Scheme.Elements.Add(defaultFiber);
            Scheme.Elements.Add(connector);

            // When inverted, the single connection into the OTDR becomes source -> connector ->
            // fiber -> OTDR; otherwise, the single connection out of it becomes OTDR -> fiber ->
            // connector -> old target. Single throws if there is not exactly one such connection.
            if (otdr.IsInvertedDirection)
            {
                var removed = Scheme.Connections.Single(x => (x.ToElement == otdr.Id));
                Scheme.Connections.Remove(removed);

                Scheme.Connections.Add(new SchemeConnection { FromElement = removed.FromElement, ToElement = connector.Id, OutputPort = removed.OutputPort });
                Scheme.Connections.Add(new SchemeConnection { FromElement = connector.Id, ToElement = defaultFiber.Id, OutputPort = 0 });
                Scheme.Connections.Add(new SchemeConnection { FromElement = defaultFiber.Id, ToElement = otdr.Id, OutputPort = removed.OutputPort });
            }
            else
            {
                var removed = Scheme.Connections.Single(x => (x.FromElement == otdr.Id));
                Scheme.Connections.Remove(removed);

                Scheme.Connections.Add(new SchemeConnection { FromElement = otdr.Id, ToElement = defaultFiber.Id, OutputPort = removed.OutputPort });
                Scheme.Connections.Add(new SchemeConnection { FromElement = defaultFiber.Id, ToElement = connector.Id, OutputPort = removed.OutputPort });
                Scheme.Connections.Add(new SchemeConnection { FromElement = connector.Id, ToElement = removed.ToElement, OutputPort = 0 });
            }

            return Scheme;
        }

        /// <summary>
        /// Built once from DalMappingProfile and shared by every instance.
        /// </summary>
        readonly static IMapper DalMapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<DalMappingProfile>();
            })
            .CreateMapper();

        public Fiber CreateFiber(int id, double lengthKm)
        {
            var defStandFib = _oxDataContext.StandardFibers.Find("Corning® SMF-28e+");
            var fiber = DalMapper.Map<StandardFiber, Fiber>(defStandFib);
            fiber.Id = id;
            fiber.Length = lengthKm;

            return fiber;
        }

        public Connector CreateConnectorOfType(string opticalConnectorType, int id)
        {
            // Any type other than "apc" falls back to the UPC catalogue entry.
            var standardConnectorCodeAndKey = opticalConnectorType == "apc" ? "APC SM" : "UPC SM";
            var standardConnector = _oxDataContext.StandardConnectors.Find(standardConnectorCodeAndKey);
            var connector = DalMapper.Map<StandardConnector, Connector>(standardConnector);
            connector.Id = id;

            // Forced to one output port, and the first coupling ratio of every wavelength
            // parameter set is set to 1 to match.
            connector.NumberOfOutputPorts = 1;

            foreach (var parameters in connector.Parameters.Values)
                parameters.CouplingRatios[0] = 1;

            return connector;
        }

        public class OtdrCalculationParameters
        {
            public double DynamicRange { get; set; }
            public double MinAttenuationDeadZone { get; set; }

            public string OpticalConnectorType { get; set; }
        }
    }
}
