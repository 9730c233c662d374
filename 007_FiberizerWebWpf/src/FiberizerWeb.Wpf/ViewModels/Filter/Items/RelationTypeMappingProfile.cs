/*
 * Converts a RelationType into a relation item view model by copying it into SelectedItem, and
 * converts the view model back by reading SelectedItem.
 */
using AutoMapper;
using FiberizerShared;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class RelationTypeMappingProfile : Profile
    {
        public RelationTypeMappingProfile()
        {
            // IsNotifying and Items are ignored, so the target keeps its own notification switch
            // and the option list that its constructor filled.
            CreateMap<RelationType, RelationTypeItemViewModel>()
                .ForMember(dest => dest.SelectedItem, opt =>
                {
                    opt.MapFrom(src => src);
                })
                .ForMember(dest => dest.IsNotifying, opt =>
                {
                    opt.Ignore();
                })
                .ForMember(dest => dest.Items, opt =>
                {
                    opt.Ignore();
                });


            CreateMap<RelationTypeItemViewModel, RelationType>()
                .ConvertUsing(src => src.SelectedItem);
        }
    }
}
