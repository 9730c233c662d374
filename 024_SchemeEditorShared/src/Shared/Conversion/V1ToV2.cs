/*
 * Converts a V1 scheme into a V2 scheme through one shared Mapper whose maps are all registered
 * once, in the static constructor. Convert maps the scheme, and each element is mapped by its
 * runtime type (fiber, connector, OTDR) on top of a base map that copies Id. The V1 topology
 * dictionary becomes a flat connection list, and measurement parameters come from the first OTDR.
 * Fiber wavelengths become exact wavelength ranges, while connectors get a single infinite range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SchemeEditorShared.V1;
using SchemeEditorShared.V2;
using SimpleMapper;
using Connector = SchemeEditorShared.V2.Connector;
using Fiber = SchemeEditorShared.V2.Fiber;

namespace SchemeEditorShared.Conversion
{
    using FiberWavelength = V1.FiberWavelength;

    public static class V1ToV2
    {
        private static readonly Mapper Mapper;

        /// <summary>
        /// Runs once before the first Convert, so every map exists before any mapping starts.
        /// </summary>
        static V1ToV2()
        {
            Mapper = new Mapper();
            CreateMapping();
        }

        /// <summary>
        /// Converts the specified scheme to V2.
        /// </summary>
        /// <param name="v1">The scheme to be converted.</param>
        /// <exception cref="System.ArgumentNullException">v1</exception>
        public static V2.Scheme Convert(V1.Scheme v1)
        {
            if (v1 == null)
            {
                throw new ArgumentNullException();
            }
            return Mapper.MapFrom<V1.Scheme, V2.Scheme>(v1);
        }

        private static void CreateMapping()
        {
            // Registered first because the fiber, connector and OTDR maps are declared BasedOn
            // this one, which is how each element gets its Id.
            Mapper.CreateMap<V1.SchemeElement, V2.SchemeElement>(MapElement);
            CreateFiberMapping();
            CreateConnectorMapping();
            CreateOtdrMapping();
            CreateMeasurementParametersMapping();
            CreateSchemeMapping();
        }

        private static void MapElement(V1.SchemeElement src, V2.SchemeElement dest, MappingContext ctx)
        {
            dest.Id = src.Id;
        }

        private static void CreateFiberMapping()
        {
            Mapper.BasedOn<V1.SchemeElement, V2.SchemeElement>().CreateMap<V1.Fiber, V2.Fiber>((src, dest, ctx) =>
            {
                dest.Length = src.Length;
                // A fiber-level Attenuation fills in every wavelength that lacks its own before
                // the list goes through the list-to-dictionary map registered below.
                ctx.Mapper.Map((object)PropagateAttanuation(src.FiberWavelengths, src.Attenuation), (object)dest.Parameters);
            });
            Mapper.CreateMap<List<FiberWavelength>, Dictionary<WavelengthRange, V2.Fiber.WavelengthParameters>>((src, dest, ctx) =>
            {
                foreach (var wavelength in src)
                {
                    // A null wavelength is keyed as 0, and a repeated wavelength overwrites the
                    // earlier entry; e.g. entries at 1310 and 1550 give two exact ranges.
                    dest[WavelengthRange.NewExact(wavelength.Wavelength.GetValueOrDefault())] = ctx.Mapper.MapFrom<FiberWavelength, V2.Fiber.WavelengthParameters>(wavelength);
                }
            });
            Mapper.CreateMap<FiberWavelength, V2.Fiber.WavelengthParameters>((src, dest, ctx) =>
            {
                dest.Attenuation = src.Attenuation ?? Conversion.DefaultValues.FiberAttenuation;
                dest.BackscatterCoefficient = src.BackscatterCoefficient ?? Conversion.DefaultValues.FiberBackscatterCoefficient;
                dest.RefractiveIndex = src.RefractionIndex ?? DefaultValues.FiberRefractiveIndex;
            });
        }

        /// <summary>
        /// Sets FiberWavelength Attenuation if it is null
        /// </summary>
        private static List<FiberWavelength> PropagateAttanuation(List<FiberWavelength> wavelengths, double? attenuation)
        {
            // Items are changed in place, so the V1 wavelength objects keep the filled-in
            // Attenuation after conversion; a null attenuation returns the list unchanged.
            return attenuation == null ? wavelengths : wavelengths.Select(i => SetAttenuationIfNull(i, attenuation.Value)).ToList();
        }

        private static FiberWavelength SetAttenuationIfNull(FiberWavelength wavelength, double attenuation)
        {
            if (wavelength.Attenuation == null)
            {
                wavelength.Attenuation = attenuation;
            }
            return wavelength;
        }

        private static void CreateConnectorMapping()
        {
            Mapper.BasedOn<V1.SchemeElement, V2.SchemeElement>()
                .CreateMap<V1.Connector, V2.Connector>((src, dest, ctx) =>
                {
                    dest.Name = src.Name;
                    dest.NumberOfOutputPorts = src.NumberOfPorts;
                    var wavelengthParameters = dest.AddSupportedWavelengthRange(WavelengthRange.NewInfinite());
                    // V1 reflectance is negated into a return loss, e.g. -45 becomes 45; a missing
                    // reflectance becomes an infinite return loss.
                    wavelengthParameters.ReturnLoss = (src.Reflectance == null) ? double.PositiveInfinity : -src.Reflectance.Value;
                    wavelengthParameters.ExcessLoss = (src.LossInDb == null) ? 0.0 : src.LossInDb.Value;
                    // Each output port needs an entry in PortParameters.Items at the same index,
                    // otherwise the indexing throws.
                    for (var i = 0; i < dest.NumberOfOutputPorts; i++)
                    {
                        var decibels = GetPortCouplingLoss(src.PortParameters.Items[i].LossInDb);
                        // Port insertion loss is negated before the decibel-to-ratio conversion; a
                        // port without a loss keeps a null ratio.
                        wavelengthParameters.CouplingRatios[i] = (decibels == null) ? (double?)null : Physics.DecibelsToRatio(decibels.Value);
                    }
                });
        }

        private static double? GetPortCouplingLoss(double? insertionLoss)
        {
            return insertionLoss == null ? (double?)null : -insertionLoss.GetValueOrDefault();
        }

        private static void CreateOtdrMapping()
        {
            Mapper
                .BasedOn<V1.SchemeElement, V2.SchemeElement>()
                .CreateMap<V1.Otdr, V2.Otdr>((src, dest, ctx) =>
                {
                    // for now, the AveragingTime is in measurement parameters
                });
        }

        private static void CreateMeasurementParametersMapping()
        {
            Mapper.CreateMap<V1.Otdr, V2.MeasurementParameters>((src, dest, ctx) =>
            {
                dest.AveragingTime = src.AveragingTime.Value;
                // Backscatter and refractive index are always the defaults here, never taken from
                // any fiber.
                dest.BackscatterCoefficient = Conversion.DefaultValues.FiberBackscatterCoefficient;
                dest.DistanceRange = src.DistanceRange;
                dest.PulseWidth = src.PulseWidth;
                dest.RefractiveIndex = Conversion.DefaultValues.FiberRefractiveIndex;
                dest.SamplingResolution = src.SamplingResolution;
                dest.Wavelength = src.ActiveWavelength ?? Conversion.DefaultValues.Wavelength;
            });
        }

        private static void CreateSchemeMapping()
        {
            Mapper.CreateMap<V1.Scheme, V2.Scheme>((src, dest, ctx) =>
            {
                dest.Connections = ctx.Mapper.MapFrom<SerializableDictionary<int, List<ElementOnPort>>, List<SchemeConnection>>(src.GraphTopology);
                dest.Description = src.SchemeDescription;
                // Each element is mapped by its runtime type, so the element maps registered above
                // decide which V2 subtype is produced.
                dest.Elements = src.Elements.Select(e => ctx.Mapper.MapFrom<V2.SchemeElement>((object)e)).ToList();
                // Only the first OTDR supplies measurement parameters; with none,
                // MeasurementParameters is not assigned here.
                var otdr = src.Elements.OfType<V1.Otdr>().FirstOrDefault();
                if (otdr != null)
                {
                    dest.MeasurementParameters = ctx.Mapper.MapFrom<V1.Otdr, V2.MeasurementParameters>(otdr);
                }
                dest.Name = src.SchemeName;
            });

            // Each key is a source element id whose list holds its targets; V1 ports count from 1
            // and V2 output ports from 0, so key 3 with {Id 7, Port 2} becomes From 3, port 1, To
            // 7.
            Mapper.CreateMap<SerializableDictionary<int, List<ElementOnPort>>, List<SchemeConnection>>((src, ctx) =>
                src.SelectMany(keyValue => keyValue.Value,
                    (keyValue, item) => new SchemeConnection {FromElement = keyValue.Key, OutputPort = item.Port - 1, ToElement = item.Id})
                    .ToList());
        }
    }
}
