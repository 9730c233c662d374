/*
 * Turns a stored Scheme into an editable SchemeViewModel. AutoMapper copies the simple members
 * first. An after-map step then builds one view model per element according to its runtime type
 * and wires connections by element Id. It also copies rendering properties through a separate
 * child mapper. Finally it enables and raises the topology change event and clears the dirty flag.
 * For measurement parameters, only values that are present are copied, and the view model is
 * marked automatic when none is set.
 */
using AutoMapper;
using SchemeEditor.ViewModels;
using SchemeEditor.Wpf.ViewModels;
using SchemeEditorShared.V2;
using System;
using System.Collections.Generic;

namespace SchemeEditor.Infrastucture.Mapping
{
	public class SchemeToViewModelAutoMapperProfile : Profile
	{
		/// <summary>
		/// A separate static mapper for element and renderer types, shared by every instance of
		/// this profile and used only inside the after-map step.
		/// </summary>
		private static readonly IMapper ChildMapper = new MapperConfiguration(cfg =>
		{
			cfg.AddProfile(new ChildSchemeToViewModelMappingProfile());
		}).CreateMapper();

		public static string Name => typeof(SchemeToViewModelAutoMapperProfile).FullName;

		public override string ProfileName => Name;

		public SchemeToViewModelAutoMapperProfile()
		{
			// Elements, Connections and SchemeRenderer are ignored here because AfterMap fills
			// them, and Creator is left untouched.
			CreateMap<Scheme, SchemeViewModel>()
				.ForMember(dest => dest.Creator, opt => opt.Ignore())
				.ForMember(dest => dest.Elements, opt => opt.Ignore())
				.ForMember(dest => dest.SchemeRenderer, opt => opt.Ignore())
				.ForMember(dest => dest.Connections, opt => opt.Ignore())
				.AfterMap((src, dest) =>
				{
					MapElementsAndConnections(src, dest);
					// Maps into the existing SchemeRenderer instance instead of replacing it; when
					// the source has no rendering properties, the renderer keeps its current
					// values.
					if (src.SchemeRenderingProperties != null)
					{
						ChildMapper.Map(src.SchemeRenderingProperties, dest.SchemeRenderer);
					}

					// Runs only after elements and connections exist, so the event is raised once
					// for the finished topology; IsDirty is cleared last so that any change
					// flagged during loading does not leave the scheme marked modified.
					dest.SkipTopologyChangedEvent = false;
					dest.RaiseTopologyChangedEvent();
					dest.IsDirty = false;
				});
			// Each condition skips a null source value, so the view model keeps its current value;
			// for example, a null PulseWidth leaves dest.PulseWidth unchanged.
			CreateMap<MeasurementParameters, MeasurementParametersViewModel>()
				.ForMember(dest => dest.AveragingTime, opt => opt.Condition(src => src.AveragingTime.HasValue))
				.ForMember(dest => dest.BackscatterCoefficient, opt => opt.Condition(src => src.BackscatterCoefficient.HasValue))
				.ForMember(dest => dest.DistanceRange, opt => opt.Condition(src => src.DistanceRange.HasValue))
				.ForMember(dest => dest.PulseWidth, opt => opt.Condition(src => src.PulseWidth.HasValue))
				.ForMember(dest => dest.RefractiveIndex, opt => opt.Condition(src => src.RefractiveIndex.HasValue))
				.ForMember(dest => dest.SamplingResolution, opt => opt.Condition(src => src.SamplingResolution.HasValue))
				.ForMember(dest => dest.IsSetAutomatically, opt => opt.MapFrom(src => IsAutomatic(src)))
				.ForMember(dest => dest.SchemeDefinedWavelengths, opt => opt.Ignore())
				.ForMember(dest => dest.InitialPulseWidths, opt => opt.Ignore())
				.ForMember(dest => dest.RefractiveIndexViewModel, opt => opt.Ignore())
				.ForMember(dest => dest.BackscatterCoefficientViewModel, opt => opt.Ignore())
				.ForMember(dest => dest.SelectedWavelength, opt => opt.Ignore())
				.ForMember(dest => dest.Errors, opt => opt.Ignore());
		}

		/// <summary>
		/// True only when all six values are null; if a single value such as DistanceRange is set,
		/// the result is false.
		/// </summary>
		private static bool IsAutomatic(MeasurementParameters parameters)
		{
			return            !parameters.AveragingTime.HasValue
							&& !parameters.BackscatterCoefficient.HasValue
							&& !parameters.DistanceRange.HasValue
							&& !parameters.PulseWidth.HasValue
							&& !parameters.RefractiveIndex.HasValue
							&& !parameters.SamplingResolution.HasValue;
		}

		private static void MapElementsAndConnections(Scheme src, SchemeViewModel dest)
		{
			// First pass: each element gets a view model owned by dest; an unsupported element
			// type throws and aborts the whole mapping, and a duplicate Id overwrites the earlier
			// entry.
			var viewModelsById = new Dictionary<int, EquipmentViewModel>();
			foreach (var element in src.Elements)
			{
				EquipmentViewModel destinationElem;

				switch (element)
				{
					case Otdr _:
						destinationElem = new OtdrViewModel(dest);
						break;
					case Fiber _:
						destinationElem = new FiberViewModel(dest);
						break;
					case Connector _:
						destinationElem = new ConnectorViewModel(dest);
						break;
					default:
						throw new ArgumentException("Not supported type");
				}

				// Maps into the pre-built instance so the child mapper fills the already chosen
				// subtype.
				destinationElem = ChildMapper.Map(element, destinationElem);

				viewModelsById[element.Id] = destinationElem;
			}

			// Second pass, which needs every element from the first pass; a connection naming an
			// unknown Id throws KeyNotFoundException.
			foreach (var connection in src.Connections)
			{
				var sink = viewModelsById[connection.ToElement];
				var source = viewModelsById[connection.FromElement];
				sink.IncomingConnection.ConnectToSource(source, connection.OutputPort);
			}
		}
	}
}
