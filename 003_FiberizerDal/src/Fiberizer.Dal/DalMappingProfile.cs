/*
 * Converts fiber and connector models from the scheme editor to and from the StandardFiber and
 * StandardConnector entities in both directions. Each model's Parameters map, keyed by
 * WavelengthRange, is flattened into a JSON array string on the entity, and the reverse maps parse
 * that string back entry by entry. An empty entity Type becomes "Custom" on the way back. Id, Name
 * and OriginalElement are not set from the entity, and neither is Length for fibers.
 */
using AutoMapper;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Newtonsoft.Json;
using SchemeEditorShared.V2;
using System.Linq;

namespace Fiberizer.Dal
{
    public class DalMappingProfile : Profile
    {
        public DalMappingProfile()
        {
            CreateMap<Fiber, StandardFiber>()
                .ForMember(dest => dest.Type, opt => opt.MapFrom(source => source.SelectedType))
                .ForMember(dest => dest.Parameters, opt => opt.Ignore())
                .AfterMap((source, destination) =>
                {
                    // Each map entry becomes one object whose property names come from the
                    // anonymous members. These names must match the keys read back in the
                    // StandardFiber to Fiber map. For example, a two-entry map serializes to a
                    // two-element JSON array.
                    var parameters = source.Parameters.Select(x => new
                    {
                        WavelengthRange = x.Key,
                        x.Value.Attenuation,
                        x.Value.BackscatterCoefficient,
                        x.Value.RefractiveIndex,
                    });

                    destination.Parameters = JsonConvert.SerializeObject(parameters);
                });

            CreateMap<Connector, StandardConnector>()
                .ForMember(dest => dest.Type, opt => opt.MapFrom(source => source.SelectedType))
                .ForMember(dest => dest.Parameters, opt => opt.Ignore())
                .AfterMap((source, destination) =>
                {
                    // Connector entries carry only ExcessLoss and ReturnLoss, under the same
                    // WavelengthRange key name that the reverse map reads.
                    var parameters = source.Parameters.Select(x => new
                    {
                        WavelengthRange = x.Key,
                        x.Value.ExcessLoss,
                        x.Value.ReturnLoss
                    });

                    destination.Parameters = JsonConvert.SerializeObject(parameters);
                });

            CreateMap<StandardFiber, Fiber>()
                .ForMember(d => d.Length, opt => opt.Ignore())
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.Name, opt => opt.Ignore())
                .ForMember(d => d.OriginalElement, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedType, opt => opt.MapFrom(source => string.IsNullOrEmpty(source.Type) ? "Custom" : source.Type))
                .ForMember(dest => dest.Parameters, opt => opt.Ignore())
                .AfterMap((source, destination) =>
                {
                    // A null or empty string leaves the destination's Parameters exactly as the
                    // Fiber instance already had it.
                    if (string.IsNullOrEmpty(source.Parameters)) return;

                    foreach (var x in JsonConvert.DeserializeObject<dynamic[]>(source.Parameters))
                    {
                        var range = x["WavelengthRange"].ToObject<WavelengthRange>();
                        // The range is rebuilt through the WavelengthRange constructor from the
                        // deserialized Min and Max, and that new instance is used as the map key.
                        var wavelengthRange = new WavelengthRange(range.Min, range.Max);

                        var parameters = new Fiber.WavelengthParameters();
                        parameters.Attenuation = (double)x["Attenuation"];
                        parameters.BackscatterCoefficient = (double)x["BackscatterCoefficient"];
                        parameters.RefractiveIndex = (double)x["RefractiveIndex"];

                        destination.Parameters.Add(wavelengthRange, parameters);
                    }
                });

            CreateMap<StandardConnector, Connector>()
                .ForMember(d => d.Id, opt => opt.Ignore())
                .ForMember(d => d.Name, opt => opt.Ignore())
                .ForMember(d => d.OriginalElement, opt => opt.Ignore())
                .ForMember(dest => dest.SelectedType, opt => opt.MapFrom(source => string.IsNullOrEmpty(source.Type) ? "Custom" : source.Type))
                .ForMember(dest => dest.NumberOfOutputPorts, opt => opt.Ignore())
                .ForMember(dest => dest.Parameters, opt => opt.Ignore())
                .AfterMap((source, destination) =>
                {
                    // The port count has to be copied before the loop, because each
                    // Connector.WavelengthParameters below is constructed with it. When the entity
                    // value is null, the destination keeps its existing count.
                    if (source.NumberOfOutputPorts.HasValue) destination.NumberOfOutputPorts = source.NumberOfOutputPorts.Value;
                    if (string.IsNullOrEmpty(source.Parameters)) return;

                    foreach (var x in JsonConvert.DeserializeObject<dynamic[]>(source.Parameters))
                    {
                        var range = x["WavelengthRange"].ToObject<WavelengthRange>();
                        var wavelengthRange = new WavelengthRange(range.Min, range.Max);

                        // The current NumberOfOutputPorts is passed in here, so the earlier
                        // assignment determines it.
                        var parameters = new Connector.WavelengthParameters(destination.NumberOfOutputPorts);
                        parameters.ExcessLoss = (double)x["ExcessLoss"];
                        parameters.ReturnLoss = (double)x["ReturnLoss"];

                        destination.Parameters.Add(wavelengthRange, parameters);
                    }
                });
        }
    }
}
