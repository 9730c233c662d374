/*
 * Single static entry point whose one mapper holds both direction profiles, so ToViewModel and
 * FromViewModel share the same configuration.
 */
using AutoMapper;
using SchemeEditor.ViewModels;
using SchemeEditorShared.V2;

namespace SchemeEditor.Infrastucture.Mapping
{
	public static class ViewModelMapper
	{
		private static readonly IMapper SchemeMapper = new MapperConfiguration(cfg =>
		{
			cfg.AddProfile<SchemeToViewModelAutoMapperProfile>();
			cfg.AddProfile<ViewModelToSchemeAutoMapperProfile>();
		}).CreateMapper();

		public static SchemeViewModel ToViewModel(Scheme scheme)
		{
			return SchemeMapper.Map<SchemeViewModel>(scheme);
		}

		public static Scheme FromViewModel(SchemeViewModel schemeVm)
		{
			return SchemeMapper.Map<Scheme>(schemeVm);
		}
	}
}
