/*
 * AutoMapper profile that turns equipment view models into scheme elements. The maps to
 * SchemeElement are redirected with As to the Otdr, Fiber or Connector map, so mapping to the base
 * type yields the matching subclass. Member maps ignore the per-wavelength parameters, and
 * AfterMap fills them in, each keyed by an exact wavelength range.
 */
using AutoMapper;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;

namespace SchemeEditor.Infrastucture.Mapping
{
	/// <summary>
	/// Maps an equipment view model, with its parameters per wavelength, to a new scheme element.
	/// </summary>
	public class ChildViewModelToSchemeMappingProfile : Profile
	{
		public ChildViewModelToSchemeMappingProfile()
		{
			CreateMap<OtdrViewModel, SchemeElement>().As<Otdr>();
			CreateMap<FiberViewModel, SchemeElement>().As<Fiber>();
			CreateMap<ConnectorViewModel, SchemeElement>().As<Connector>();

			CreateMap<OtdrViewModel, Otdr>();
			CreateMap<FiberViewModel, Fiber>()
				.ForMember(dest => dest.Parameters, opt => opt.Ignore())
				.AfterMap((src, dest, context) =>
				{
					foreach (var parameters in src.Parameters)
					{
						// Writing through the indexer means two entries with the same wavelength
						// leave only the later one.
						dest.Parameters[WavelengthRange.NewExact(parameters.Wavelength)] =
							context.Mapper.Map<Fiber.WavelengthParameters>(parameters);
					}
				});
			CreateMap<ConnectorViewModel, Connector>()
				.ForMember(dest => dest.Parameters, opt => opt.Ignore())
				.AfterMap((src, dest, context) =>
				{
					foreach (var parameters in src.Parameters)
					{
						// The connector supplies the parameters object for the new range, and the
						// map fills that object in place.
						context.Mapper.Map(parameters, dest.AddSupportedWavelengthRange(WavelengthRange.NewExact(parameters.Wavelength)));
					}
				});

			CreateMap<FiberWavelengthParametersViewModel, Fiber.WavelengthParameters>();
			// Return loss is the negated reflectance, and a missing reflectance becomes infinite
			// return loss. Example: reflectance -45 gives return loss 45.
			CreateMap<ConnectorWavelengthParametersViewModel, Connector.WavelengthParameters>()
				.ForMember(dest => dest.ReturnLoss, opt => opt.MapFrom(src => src.Reflectance.HasValue ? -src.Reflectance.Value : double.PositiveInfinity))
				.ForMember(dest => dest.CouplingRatios, opt => opt.Ignore())
				.AfterMap((src, dest) =>
				{
					// Only as many ports as both sides hold are copied.
					for (var i = 0; i < src.PortParameters.Count && i < dest.CouplingRatios.Length; ++i)
					{
						var port = src.PortParameters[i];
						// A default port writes null; a hand-set one writes its fraction, so 25
						// percent gives 0.25.
						dest.CouplingRatios[i] = port.IsDefaultPercentage ? (double?)null : port.Percentage / 100;
					}
				});
		}
	}
}
