/*
 * Turns a stored file entity into a TraceGen Otdr, choosing the conversion by the file's runtime
 * type. Scheme files are unzipped and parsed as a scheme, and link map files as a link map. Each
 * is handed to its own mapper, which gets the same context, wavelength, inner fiber length and
 * connector type. Any other file type throws an ArgumentException.
 */
using System;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.Site.Tools;
using SchemeEditorShared.Serialization.Extensions;
using TraceGen;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;
using Otdr = TraceGen.Otdr;

namespace FiberizerWeb.Site.Services.Miscellanea
{
    public class FileToTraceGenMapper
    {
        public OxDataContext OxDataContext { get; set; }

        public Double Wavelength { get; set; }

        public Double InnerFiberLengthMeters { get; set; }

        public string OpticalConnectorType { get; set; }

        /// <summary>
        /// All four properties are copied into the chosen mapper, so they must be set before Map is
        /// called.
        /// </summary>
        public Otdr Map(File file)
        {
            if (file is OxSchemeFile)
                return new SchemeToTraceGenMapper
                    {OxDataContext = OxDataContext, Wavelength = Wavelength, 
                        InnerFiberLengthMeters = InnerFiberLengthMeters, OpticalConnectorType = OpticalConnectorType }
                    .Map(file.GetUnzippedData().ToScheme());
            if (file is LinkMapFile)
                return new VScoutToTraceGenMapper
                    {OxDataContext = OxDataContext, Wavelength = Wavelength, InnerFiberLengthMeters = InnerFiberLengthMeters, OpticalConnectorType = OpticalConnectorType}
                    .Map(file.GetUnzippedData().ToApiLinkMap());

            throw new ArgumentException(file.GetType().Name + " type is not supported");
        }
    }
}
