/*
 * An AutoMapper profile that converts between stored DateTime values and DateTimePickerViewModel.
 * Values going to the picker are turned into local time with sub-second parts dropped, and values
 * coming back are turned into universal time.
 */
using System;
using AutoMapper;

namespace FiberizerWeb.ViewModels.Filter
{
    public class DateTimePickerMappingProfile : Profile
    {
        public DateTimePickerMappingProfile()
        {

            // Date, Time and IsNotifying are ignored because Date and Time are computed from
            // DateTime, and IsNotifying belongs to the notification base class.
            CreateMap<DateTime, DateTimePickerViewModel>()
                .ForMember(dest => dest.DateTime, opt => opt.MapFrom(src => TrancateMiliseconds(src.ToLocalTime())))
                .ForMember(dest => dest.Date, opt => opt.Ignore())
                .ForMember(dest => dest.Time, opt => opt.Ignore())
                .ForMember(dest => dest.IsNotifying, opt => opt.Ignore())
                ;

            // The truncated picker value has DateTimeKind.Unspecified, which ToUniversalTime
            // treats as local time, so the round trip is consistent.
            CreateMap<DateTimePickerViewModel, DateTime>()
                .ConvertUsing(src => src.DateTime.ToUniversalTime())
                ;
        }

        private static DateTime TrancateMiliseconds(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
