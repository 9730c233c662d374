/*
 * Turns an edited SchemeViewModel back into a Scheme. AutoMapper copies scalar members and maps
 * the renderer to SchemeRenderingProperties. An after-map step then gives each equipment item a
 * fresh sequential Id and rewrites connections as Id pairs, skipping open ones. Measurement values
 * are written only when the parameters are not set automatically.
 */
using AutoMapper;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using System.Collections.Generic;
using System.Linq;

namespace SchemeEditor.Infrastucture.Mapping
{
	public class ViewModelToSchemeAutoMapperProfile : Profile
	{
		private static readonly IMapper ChildMapper = new MapperConfiguration(cfg =>
		{
			cfg.AddProfile(new ChildViewModelToSchemeMappingProfile());
		}).CreateMapper();

		public static string Name => typeof(ViewModelToSchemeAutoMapperProfile).FullName;

		public override string ProfileName => Name;

		public ViewModelToSchemeAutoMapperProfile()
		{
			// Used by the SchemeRenderingProperties member mapping below.
			CreateMap<SchemeRenderer, SchemeRenderingProperties>();

			CreateMap<SchemeViewModel, Scheme>()
				.ForMember(dest => dest.SchemeRenderingProperties,
					opt => opt.MapFrom(source => source.SchemeRenderer))
				.ForMember(dest => dest.Elements, opt => opt.Ignore())
				.ForMember(dest => dest.Connections, opt => opt.Ignore())
				.AfterMap(MapElementsAndConnections);

			// When IsSetAutomatically is true, all six members are skipped, so the destination
			// keeps its existing values.
			CreateMap<MeasurementParametersViewModel, MeasurementParameters>()
				.ForMember(dest => dest.AveragingTime, opt => opt.Condition(src => !src.IsSetAutomatically))
				.ForMember(dest => dest.BackscatterCoefficient, opt => opt.Condition(src => !src.IsSetAutomatically))
				.ForMember(dest => dest.DistanceRange, opt => opt.Condition(src => !src.IsSetAutomatically))
				.ForMember(dest => dest.PulseWidth, opt => opt.Condition(src => !src.IsSetAutomatically))
				.ForMember(dest => dest.RefractiveIndex, opt => opt.Condition(src => !src.IsSetAutomatically))
				.ForMember(dest => dest.SamplingResolution, opt => opt.Condition(src => !src.IsSetAutomatically));
		}

		private static void MapElementsAndConnections(SchemeViewModel src, Scheme dest)
		{
			// Ids are renumbered from zero in Equipment order on every save, so three items get
			// Ids 0, 1 and 2 no matter which Ids they were loaded with.
			int idCounter = 0;
			var idsByViewModels = new Dictionary<EquipmentViewModel, int>();
			dest.Elements = new List<SchemeElement>();
			foreach (var element in src.Equipment)
			{
				// Requested as the base SchemeElement type.
				var schemeElem = ChildMapper.Map<SchemeElement>(element);

				schemeElem.Id = idCounter++;
				idsByViewModels[element] = schemeElem.Id;
				dest.Elements.Add(schemeElem);
			}

			dest.Connections = new List<SchemeConnection>();
			// Open connections are left out; a closed connection whose Source or Destination is
			// not in Equipment throws KeyNotFoundException.
			foreach (var connection in src.Connections.Where(c => !c.IsOpen))
			{
				var schemeConnection = new SchemeConnection
				{
					FromElement = idsByViewModels[connection.Source],
					OutputPort = connection.SourcePort,
					ToElement = idsByViewModels[connection.Destination],
				};
				dest.Connections.Add(schemeConnection);
			}
		}
	}
}
