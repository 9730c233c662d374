/*
 * Builds a TraceGen Otdr model and its measurement parameters from a stored file, an OTDR entity
 * and the requested measurement settings. Map first copies the requested settings into a shared
 * OtdrConfigurator, converting their units. It then finds the OTDR's parameter entry for the
 * wavelength to get a connector type, and passes the file to FileToTraceGenMapper. The resulting
 * Otdr is then configured with the dynamic range and dead zone for that wavelength, the
 * configurator produces measurement parameters, and their point count is capped. The configurator
 * field carries state between these steps, so the settings must be applied before
 * CreateMeasurementParameters runs.
 */
using System;
using System.Linq;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Newtonsoft.Json;
using SchemeEditorShared.V2;
using SchemeEditorShared.V2.Util;
using TraceGen;
using TraceGen.Utils;
using Otdr = TraceGen.Otdr;

namespace FiberizerWeb.Site.Services.Miscellanea
{
    public class ComplexFileToTraceGenMapper
    {
        /// <summary>
        /// OxDataContext, OtdrEntity and File must all be set before Map is called, since Map reads
        /// each of them without a null check.
        /// </summary>
        public OxDataContext OxDataContext { get; set; }
        public FiberizerWeb.Site.DataAccessLayer.Entities.Otdr OtdrEntity { get; set; }
        public File File { get; set; }

        public Result Map(MeasurementParameters measurementParameters)
        {
            ApplyMeasurementParameters(measurementParameters);

            // Single throws unless exactly one stored entry lies within 1e-5 of the requested
            // wavelength; for example, 1550 matches a stored 1550.000001.
            var selectedOtdrParameter =
                JsonConvert.DeserializeObject<dynamic[]>(
                        OtdrEntity.Parameters)
                    .Select(x => new
                    {
                        Wavelength = (double) x["Wavelength"],
                        OpticalConnectorType = (string) x["OpticalConnectorType"]
                    })
                    .Single(x => Math.Abs(x.Wavelength - measurementParameters.Wavelength) < 1e-5);

            var otdr = new FileToTraceGenMapper
                {
                    OxDataContext = OxDataContext,
                    Wavelength = measurementParameters.Wavelength,
                    InnerFiberLengthMeters = OtdrEntity.InnerFiberLengthInMeters,
                    OpticalConnectorType = selectedOtdrParameter.OpticalConnectorType
                }
                .Map(File);

            // The same JSON is parsed again here, this time for dynamic range and dead zone rather
            // than connector type.
            ConfigureOtdr(otdr, OtdrEntity.Parameters, measurementParameters.Wavelength);

            // The result depends on the measurement values written earlier by
            // ApplyMeasurementParameters and on the OTDR values set by ConfigureOtdr.
            var otdrMeasurementParameters = _otdrConfigurator.CreateMeasurementParameters();

            CheckPointsCount(otdrMeasurementParameters, OtdrEntity.MaxNumberOfSamplingPoints);
            
            return new Result
            {
                Otdr = otdr,
                MeasurementParameters = otdrMeasurementParameters
            };
        }

        /// <summary>
        /// An existing supplier block is left as it is; only a null block is replaced, by a clone
        /// of the Default block.
        /// </summary>
        public void FixSupplierParameters(Brasazo.SorExaminer.OtdrDataFormat.OtdrDataKnownBlocks otdrDataKnownBlocks)
        {
            if (otdrDataKnownBlocks.SupplierParameters == null)
            {
                otdrDataKnownBlocks.SupplierParameters =
                    ((Brasazo.SharedCommons.SorSerialization.ICloneable<Brasazo.SorExaminer.OtdrDataFormat.Structures.SupplierParametersBlock>)
                        Brasazo.SorExaminer.OtdrDataFormat.Structures.SupplierParametersBlock.Default).Clone();
            }
        }

        private void ConfigureOtdr(Otdr otdr, String otdrParameters, Double wavelength)
        {
            // A missing DynamicRange defaults to 42 and a missing MinAttenuationDeadZone to 4.
            // Duplicate wavelengths make ToDictionary throw. Each wavelength becomes an exact
            // range key for FindBestParameters.
            var parameters = WavelengthRangeSelector.FindBestParameters(
                JsonConvert.DeserializeObject<dynamic[]>(otdrParameters).ToDictionary(
                    x => (Double)x["Wavelength"],
                    x => new OtdrExpander.OtdrCalculationParameters
                        {
                            DynamicRange = (Double?)x["DynamicRange"] ?? 42,
                            MinAttenuationDeadZone = (Double?)x["MinAttenuationDeadZone"] ?? 4,
                            OpticalConnectorType = (String)x["OpticalConnectorType"]
                        }).ToDictionary(x => WavelengthRange.NewExact(x.Key), x => x.Value), wavelength);

            if (parameters == null)
            {
                throw new ArgumentException("Otdr does not define parameters for the provided wavelength");
            }

            _otdrConfigurator.OtdrDynamicRange = parameters.DynamicRange;
            _otdrConfigurator.OtdrAttenuationDeadZone = parameters.MinAttenuationDeadZone;
            _otdrConfigurator.ConfigureOtdr(otdr);
        }

        /// <summary>
        /// The values are checked in order and the first missing one throws, so any values checked
        /// before it are already written to the configurator.
        /// </summary>
        private void ApplyMeasurementParameters(MeasurementParameters measurementParameters)
        {
            if (!measurementParameters.AveragingTime.HasValue)
            {
                throw new ArgumentException("Measurement parameters does not specify averaging time");
            }

            _otdrConfigurator.MeasurementAveragingTime = measurementParameters.AveragingTime.Value.TotalSeconds;

            if (!measurementParameters.PulseWidth.HasValue)
            {
                throw new ArgumentException("Measurement parameters does not specify pulse width");
            }

            // Converts nanoseconds to seconds, so a pulse width of 10 becomes 1e-8.
            _otdrConfigurator.MeasurementPulseWidth = measurementParameters.PulseWidth.Value*1e-9;

            if (!measurementParameters.DistanceRange.HasValue)
            {
                throw new ArgumentException("Measurement parameters does not specify distance range");
            }

            // Converts kilometres to metres, so 50 becomes 50000.
            _otdrConfigurator.MeasurementDistanceRange = measurementParameters.DistanceRange.Value*1e3;

            if (!measurementParameters.SamplingResolution.HasValue)
            {
                throw new ArgumentException("Measurement parameters does not specify sampling resolution");
            }

            _otdrConfigurator.MeasurementDistanceResolution = measurementParameters.SamplingResolution.Value;

            if (!measurementParameters.RefractiveIndex.HasValue)
            {
                throw new ArgumentException("Measurement parameters does not specify refractive index");
            }

            _otdrConfigurator.MeasurementRefractiveIndex = measurementParameters.RefractiveIndex.Value;

            // Wavelength is not checked for null. It is converted from nanometres to metres, so
            // 1550 becomes 1.55e-6.
            _otdrConfigurator.MeasurementWavelength = measurementParameters.Wavelength*1e-9;
        }

        private static void CheckPointsCount(Otdr.MeasurementParameters measurementParameters,
            Int32? otdrMaxPointsCount)
        {
            // An OTDR maximum of 64000 gives 64000, while a null maximum or one of 200000 gives
            // 100000.
            var maxPointCount = Math.Min(ForcedMaxPointCount, otdrMaxPointsCount ?? ForcedMaxPointCount);

            // The point count can only be lowered here, never raised.
            measurementParameters.PointCount = Math.Min(measurementParameters.PointCount, maxPointCount);
        }

        private const Int32 ForcedMaxPointCount = 100000;

        /// <summary>
        /// Each mapper instance has one configurator, so repeated Map calls on the same instance
        /// reuse its settings.
        /// </summary>
        private readonly OtdrConfigurator _otdrConfigurator = new OtdrConfigurator();

        public struct Result
        {
            public Otdr Otdr { get; set; }
            public Otdr.MeasurementParameters MeasurementParameters { get; set; }
        }
    }
}
