/*
 * Maps a wavelength value to a NominalWaveLengthItemViewModel by putting it into SelectedItem.
 * IsNotifying and Items are left untouched by the map. The reverse map returns SelectedItem,
 * matching the double item group used by ItemGroupMappingProfile.
 */
using AutoMapper;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class NominalWaveLengthMappingProfile : Profile
    {
        public NominalWaveLengthMappingProfile()
        {
            #region Model to ViewModel
            CreateMap<double, NominalWaveLengthItemViewModel>()
                .ForMember(dest => dest.SelectedItem,
                    opt => opt.MapFrom(src => src))
                .ForMember(dest => dest.IsNotifying,
                    opt => opt.Ignore())
                .ForMember(dest => dest.Items,
                    opt => opt.Ignore())
                ;
            #endregion

            CreateMap<NominalWaveLengthItemViewModel, double>()
                .ConvertUsing(src => src.SelectedItem);
        }
    }
}
