using AutoMapper;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;
using System.Collections.Generic;
using System.Linq;

namespace SchemeEditor.Infrastucture.Mapping
{
	/// <summary>
	/// Maps the scheme's elements, their wavelength parameters and rendering properties onto existing view models.
	/// </summary>
	public class ChildSchemeToViewModelMappingProfile : Profile
	{
		private static readonly IMapper ParametersMapper = new MapperConfiguration(cfg =>
		{
			cfg.AddProfile(new ChildSchemeToViewModelMappingProfile());
		}).CreateMapper();

		public ChildSchemeToViewModelMappingProfile()
		{
			CreateMap<SchemeRenderingProperties, SchemeRenderer>();

			CreateMap<Otdr, OtdrViewModel>();
			CreateMap<Fiber, FiberViewModel>()
				.ForMember(dest => dest.Parameters, opt => opt.Ignore())
				.AfterMap((src, dest) => MapWavelengthParameters(src.Parameters, dest));
			CreateMap<Connector, ConnectorViewModel>()
				.ForMember(dest => dest.Parameters, opt => opt.Ignore())
				.AfterMap((src, dest) => MapWavelengthParameters(src.Parameters, dest));

			CreateMap<Fiber.WavelengthParameters, FiberWavelengthParametersViewModel>();
			CreateMap<Connector.WavelengthParameters, ConnectorWavelengthParametersViewModel>()
				.ForMember(dest => dest.Reflectance, opt => opt.MapFrom(src =>
					double.IsPositiveInfinity(src.ReturnLoss) ? (double?)null : -src.ReturnLoss))
				.AfterMap((src, dest) =>
				{
					for (var i = 0; i < dest.PortParameters.Count && i < src.CouplingRatios.Length; ++i)
					{
						if (src.CouplingRatios[i] != null)
						{
							dest.PortParameters[i].Percentage = src.CouplingRatios[i].Value * 100;
						}
					}
				});
		}

		/// <summary>
		/// Adds to the view model the parameters of each wavelength range: an exact range gives its wavelength,
		/// a wider one (an upgraded V1 connector has an infinite range) the standard wavelengths it holds.
		/// </summary>
		public static void MapWavelengthParameters<TParameters, TVm>(Dictionary<WavelengthRange, TParameters> parameters,
			WavelengthParameterizedViewModel<TVm> viewModel)
			where TVm : WavelengthParametersViewModel
		{
			foreach (var item in parameters)
			{
				var range = item.Key;
				var wavelengths = range.Min.Equals(range.Max)
					? new[] { range.Min }
					: new WavelengthFactory().StandardWavelengths.Where(w => range.Min <= w && w <= range.Max).ToArray();
				foreach (var wavelength in wavelengths)
				{
					ParametersMapper.Map(item.Value, viewModel.AddWavelengthParameters(wavelength));
				}
			}
		}
	}
}
