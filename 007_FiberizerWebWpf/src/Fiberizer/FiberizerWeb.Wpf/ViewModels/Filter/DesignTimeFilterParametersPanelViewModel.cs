/*
 * Builds sample data for the filter parameters panel so it shows content without a data store. One
 * static AutoMapper mapper is set up with the filter-parameters profile and the item-group
 * profiles for strings, relation types, wavelengths and date periods. The constructor fills the
 * file-name-parts panel and the last-modification-periods panel by mapping small arrays through
 * that mapper, and fills the tags panel from a test tag collection.
 */
using AutoMapper;
using FiberizerShared;
using FiberizerShared.Filter;
using static FiberizerShared.Filter.FilterParameters;
using FiberizerWeb.ViewModels.Filter.Items;
using System.Collections.Generic;

namespace FiberizerWeb.ViewModels.Filter
{
    public class DesignTimeFilterParametersPanelViewModel : FilterParametersPanelViewModel
    {
        /// <summary>
        /// Static, so the mapper configuration is built once and shared by every instance rather
        /// than rebuilt per construction.
        /// </summary>
        private static readonly IMapper FilterMapper = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<FilterParametersMappingProfile>();
            cfg.AddProfile<ItemGroupMappingProfile<string, StringItemViewModel>>();
            cfg.AddProfile<ItemGroupMappingProfile<RelationType, RelationTypeItemViewModel>>();
            cfg.AddProfile<ItemGroupMappingProfile<double, NominalWaveLengthItemViewModel>>();
            cfg.AddProfile<ItemGroupMappingProfile<DateTimePeriod, PeriodItemViewModel>>();
        }).CreateMapper();

        public DesignTimeFilterParametersPanelViewModel()
        {
            FileNamePartsPanel = FilterMapper.Map<IEnumerable<string>, ItemGroupViewModel<StringItemViewModel>>(
                    new[] { "part1", "part2" });

            TagsPanel = new TagsViewModel(DesignTimeTagsViewModel.CreateTestTagCollection());

            // The periods are computed from DateTime.Now at each construction: one runs from 10 to
            // 9 days ago, the other covers the last day.
            LastModificationPeriodsPanel =
                FilterMapper.Map<IEnumerable<DateTimePeriod>, ItemGroupViewModel<PeriodItemViewModel>>(
                    new[]
                    {
                        new DateTimePeriod { From = System.DateTime.Now.AddDays(-10), To = System.DateTime.Now.AddDays(-9) },
                        new DateTimePeriod { From = System.DateTime.Now.AddDays(-1), To = System.DateTime.Now },
                    });
        }
    }
}
