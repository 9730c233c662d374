/*
 * Maps a plain string into a text item view model's Text, leaving IsNotifying untouched, and maps
 * the view model back to its Text.
 */
using AutoMapper;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class StringMappingProfile : Profile
    {
        public StringMappingProfile()
        {
            CreateMap<string, StringItemViewModel>()
                .ForMember(dest => dest.Text, opt =>
                {
                    opt.MapFrom(src => src);
                })
                .ForMember(dest => dest.IsNotifying, opt =>
                {
                    opt.Ignore();
                });


            CreateMap<StringItemViewModel, string>()
                .ConvertUsing(src => src.Text);
        }
    }
}
