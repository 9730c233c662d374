/*
 * Turns a sequence of tag ids into a tags view model by passing them to SetInitialCheck after
 * mapping. Turns the view model back into the ids of its selected tags.
 */
using AutoMapper;
using FiberizerWeb.ViewModels.MoveDialog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class TagsMappingProfile : Profile
    {
        public TagsMappingProfile()
        {
            CreateMap<IEnumerable<Guid>, TagsViewModel>()
                .ForMember(dest => dest.Description, opt => { opt.Ignore(); })
                .ForMember(dest => dest.IsNotifying, opt => { opt.Ignore(); })
                .ForMember(dest => dest.PanelAsString, opt => { opt.Ignore(); })
                .AfterMap((src, dest) =>
                {
                    // A List is passed through as it is; any other sequence is copied into a new
                    // list first.
                    var elements = (src as List<Guid>) ?? src.ToList();
                    dest.SetInitialCheck(elements);
                });


            CreateMap<TagsViewModel, List<Guid>>()
                .ConvertUsing(src => src.GetSelectedTags().Select(item => item.Id).ToList());
        }
    }
}
