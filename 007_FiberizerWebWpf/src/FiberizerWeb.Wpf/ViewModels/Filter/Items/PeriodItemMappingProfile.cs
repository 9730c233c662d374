/*
 * Maps between a shared DateTimePeriod and the period item view model in both directions. On the
 * way in, each boundary is wrapped in a DateTimePickerViewModel; on the way out, each picker's
 * DateTime is read back.
 */
using AutoMapper;
using static FiberizerShared.Filter.FilterParameters;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class PeriodItemMappingProfile : Profile
    {
        public PeriodItemMappingProfile()
        {
            // From and To are ignored during member mapping because ConstructUsing already fills
            // them with fresh pickers.
            CreateMap<DateTimePeriod, PeriodItemViewModel>()
                .ForMember(dest => dest.From, opt => { opt.Ignore(); })
                .ForMember(dest => dest.To, opt => { opt.Ignore(); })
                .ConstructUsing(src => new PeriodItemViewModel()
                {
                    From = new DateTimePickerViewModel() {DateTime = src.From},
                    To = new DateTimePickerViewModel() {DateTime = src.To}
                });


            CreateMap<PeriodItemViewModel, DateTimePeriod>()
                .ForMember(dest => dest.From, opt => { opt.MapFrom(src => src.From.DateTime); })
                .ForMember(dest => dest.To, opt => { opt.MapFrom(src => src.To.DateTime); });
        }
    }
}
