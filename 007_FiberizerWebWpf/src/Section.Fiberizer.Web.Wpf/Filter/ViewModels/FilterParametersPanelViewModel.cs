/*
 * Converts a FilterParameters object to and from a panel view model made of one sub-panel per
 * criterion, and exposes a single change event for the whole filter. Assigning FilterParameters
 * maps its lists into the sub-panels through a shared static mapper, which replaces each panel
 * through its setter. Each setter moves the change handler from the old panel to the new one. When
 * any panel reports changed input, the cached FilterParameters is dropped and the event is
 * re-raised, so the next read rebuilds a fresh object from the panels. HasErrors stays true until
 * a non-null filter has been assigned once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Caliburn.Micro;
using FiberizerApi;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Filter.Items;

namespace FiberizerWeb.ViewModels.Filter
{
    /// <summary>
    /// Mapping rules in both directions between the filter data object and the panel view model;
    /// FileTypeFilters and LastModificationPeriods are built by hand in AfterMap steps rather than
    /// by member mapping.
    /// </summary>
    public class FilterParametersMappingProfile : Profile
    {
        public FilterParametersMappingProfile()
        {
            // Each source list maps to its matching panel through the item-group profiles
            // registered with this one. FilterParameters is ignored so that mapping into the view
            // model never writes through that setter, and FileTypeFiltersPanel is ignored because
            // the first AfterMap builds it.
            CreateMap<FilterParameters, FilterParametersPanelViewModel>()
                .ForMember(dest => dest.FilterParameters, opt => opt.Ignore())
                .ForMember(dest => dest.FileTypeFiltersPanel, opt => opt.Ignore())
                .ForMember(dest => dest.FileNamePartsPanel,
                    opt => opt.MapFrom(src => src.FileNameParts))
                .ForMember(dest => dest.NominalWaveLengthPanel,
                    opt => opt.MapFrom(src => src.NominalWaveLengths))
                .ForMember(dest => dest.RelationTypePanel,
                    opt => opt.MapFrom(src => src.RelationTypes))
                .ForMember(dest => dest.TagsPanel,
                    opt => opt.MapFrom(src => src.TagIds))
                .ForMember(dest => dest.LastModificationPeriodsPanel,
                    opt => opt.MapFrom(src => src.LastModificationPeriods))
                .ForMember(dest => dest.IsNotifying, opt => opt.Ignore())
                .AfterMap((filter, vm) =>
                {
                    // Builds the file-type panel from the source list copied to an array; for
                    // example, a list of two file types yields a FileTypeFilter constructed from a
                    // two-element array.
                    vm.FileTypeFiltersPanel = new FileTypeFiltersPanelViewModel
                    {
                        FileTypeFilter = new FileTypeFilter(filter.FileTypeFilters.ToArray()),
                        Description = "IDS_File_has_the_following_type_s"
                    };
                })
                .AfterMap((filter, vm) =>
                {
                    // The description steps run after member mapping, so each relies on its mapped
                    // panel being non-null; each assigns a fixed string to that panel's
                    // Description.
                    vm.FileNamePartsPanel.Description = "IDS_and_file_name_contains";
                })
                .AfterMap((filter, vm) =>
                {
                    vm.NominalWaveLengthPanel.Description =
                        "IDS_and_trace_has_the_following_nominal_wavelength";
                })
                .AfterMap((filter, vm) =>
                {
                    vm.RelationTypePanel.Description = "IDS_and_has_the_following_relation";
                })
                .AfterMap((filter, vm) =>
                {
                    vm.TagsPanel.Description =
                        "IDS_and_belongs_to_any_of_the_following_collections";
                })
                .AfterMap((filter, vm) =>
                {
                    vm.LastModificationPeriodsPanel.Description =
                        "IDS_and_was_last_modified_during_one_the_following_periods";
                });


            // In the reverse direction CableIds and LocationIds are ignored, so they keep whatever
            // the destination object starts with rather than anything taken from the panels.
            CreateMap<FilterParametersPanelViewModel, FilterParameters>()
                .ForMember(dest => dest.CableIds, opt => opt.Ignore())
                .ForMember(dest => dest.LocationIds, opt => opt.Ignore())
                .ForMember(dest => dest.FileTypeFilters, opt => opt.Ignore())
                .ForMember(dest => dest.FileNameParts,
                    opt => opt.MapFrom(src => src.FileNamePartsPanel))
                .ForMember(dest => dest.NominalWaveLengths,
                    opt => opt.MapFrom(src => src.NominalWaveLengthPanel))
                .ForMember(dest => dest.RelationTypes,
                    opt => opt.MapFrom(src => src.RelationTypePanel))
                .ForMember(dest => dest.TagIds,
                    opt => opt.MapFrom(src => src.TagsPanel))
                .ForMember(dest => dest.LastModificationPeriods,
                    opt => opt.Ignore())
                .AfterMap((vm, filter) =>
                {
                    // Reads the selected types back from the file-type panel into a new list, so
                    // the result does not share the panel's collection.
                    filter.FileTypeFilters = vm.FileTypeFiltersPanel.FileTypeFilter.SetFileTypes.ToList();
                })
                .AfterMap((vm, filter) =>
                {
                    // Each panel item becomes one DateTimePeriod holding the DateTime of its From
                    // and To; for example, two period items produce a two-element list in the same
                    // order. The member is mapped by hand here, which is why it is ignored above.
                    filter.LastModificationPeriods = vm.LastModificationPeriodsPanel.Items
                        .Select(x => new FilterParameters.DateTimePeriod
                        {
                            From = x.Item.From.DateTime,
                            To = x.Item.To.DateTime
                        }).ToList();
                });

            // Registers a map from the period panel to a list of periods in the same mapper
            // configuration.
            CreateMap<ItemGroupViewModel<PeriodItemViewModel>,
                List<FilterParameters.DateTimePeriod>>();
        }

    }

    /// <summary>
    /// FilterInputChanged fires whenever any sub-panel changes or a new filter is assigned, and
    /// FilterParameters exposes the current filter, rebuilt lazily from the panels.
    /// </summary>
    public class FilterParametersPanelViewModel : PropertyChangedBase, INotifyFilterInputChanged
    {
        /// <summary>
        /// Built once and shared by every instance; the item, tag and period profiles are needed
        /// because the panel members map through them.
        /// </summary>
        private static readonly IMapper FilterVmMapper = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<FilterParametersMappingProfile>();
            cfg.AddProfile<TagsMappingProfile>();
            cfg.AddProfile<ItemGroupMappingProfile<string, StringItemViewModel>>();
            cfg.AddProfile<ItemGroupMappingProfile<RelationType, RelationTypeItemViewModel>>();
            cfg.AddProfile<ItemGroupMappingProfile<double, NominalWaveLengthItemViewModel>>();
            cfg.AddProfile<ItemGroupMappingProfile<FilterParameters.DateTimePeriod,
                PeriodItemViewModel>>();
            cfg.AddProfile<PeriodItemMappingProfile>();
            cfg.AddProfile<StringMappingProfile>();
            cfg.AddProfile<NominalWaveLengthMappingProfile>();
            cfg.AddProfile<RelationTypeMappingProfile>();
        }).CreateMapper();

        /// <summary>
        /// Becomes true on the first non-null FilterParameters assignment and is never reset, so
        /// HasErrors reports errors until then.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Cache for the FilterParameters getter; null means the filter must be rebuilt from the
        /// panels.
        /// </summary>
        private FilterParameters _filterParameters;

        public FilterParameters FilterParameters
        {
            // Builds the filter from the current panels only when the cache is empty, then keeps
            // it until OnFilterInputChanged clears it.
            get => _filterParameters ?? (_filterParameters =
                       FilterVmMapper.Map<FilterParametersPanelViewModel, FilterParameters>(this));
            set
            {
                // Uses the static Equals, so an equal value skips both the remap and the event;
                // which values count as equal depends on FilterParameters' Equals.
                if (Equals(_filterParameters, value))
                {
                    return;
                }

                if (value != null)
                {
                    _isInitialized = true;
                }

                // The cache is set before mapping, so after mapping the getter returns this same
                // instance instead of rebuilding it.
                _filterParameters = value;
                // Mapping replaces the panels through their setters, which re-attaches the change
                // handler to each new panel before the event below is raised.
                FilterVmMapper.Map(_filterParameters, this);
                FilterInputChanged.Raise(this);
            }
        }

        private void InitializeViewModel(FilterParameters filterParameters)
        {
        }

        /// <summary>
        /// Содержит значения фильтра из блока 'Имя файла содержит'
        /// </summary>
        private ItemGroupViewModel<StringItemViewModel> _fileNamePartsPanel;

        public ItemGroupViewModel<StringItemViewModel> FileNamePartsPanel
        {
            get => _fileNamePartsPanel;
            set
            {
                // The reference check keeps the handler from being attached twice to the same
                // panel; below, the handler moves from the outgoing panel to the incoming one.
                if (ReferenceEquals(_fileNamePartsPanel, value))
                {
                    return;
                }
                UpdateFilterInputChangedNotifier(_fileNamePartsPanel, value);
                _fileNamePartsPanel = value;
                NotifyOfPropertyChange(() => FileNamePartsPanel);
            }
        }

        /// <summary>
        /// Содержит значения фильтра из блока 'Номинальная длина волны'
        /// </summary>
        private ItemGroupViewModel<NominalWaveLengthItemViewModel> _nominalWaveLengthPanel;

        public ItemGroupViewModel<NominalWaveLengthItemViewModel> NominalWaveLengthPanel
        {
            get => _nominalWaveLengthPanel;
            set
            {
                if (ReferenceEquals(_nominalWaveLengthPanel, value))
                {
                    return;
                }
                // Same hand-over as FileNamePartsPanel; the helper skips a null old or new panel.
                UpdateFilterInputChangedNotifier(_nominalWaveLengthPanel, value);
                _nominalWaveLengthPanel = value;
                NotifyOfPropertyChange(() => NominalWaveLengthPanel);
            }
        }

        /// <summary>
        /// Содержит значения фильтра из блока 'Тип связи'
        /// </summary>
        private ItemGroupViewModel<RelationTypeItemViewModel> _relationTypePanel;

        public ItemGroupViewModel<RelationTypeItemViewModel> RelationTypePanel
        {
            get => _relationTypePanel;
            set
            {
                if (ReferenceEquals(_relationTypePanel, value))
                {
                    return;
                }
                UpdateFilterInputChangedNotifier(_relationTypePanel, value);
                _relationTypePanel = value;
                NotifyOfPropertyChange(() => RelationTypePanel);
            }
        }

        /// <summary>
        /// Содержит значения фильтра из блока 'Участвует в коллекциях'
        /// </summary>
        private TagsViewModel _tagsPanel;

        public TagsViewModel TagsPanel
        {
            get => _tagsPanel;
            set
            {
                if (ReferenceEquals(_tagsPanel, value))
                {
                    return;
                }
                UpdateFilterInputChangedNotifier(_tagsPanel, value);
                _tagsPanel = value;
                NotifyOfPropertyChange(() => TagsPanel);
            }
        }

        /// <summary>
        /// Содержит значения фильтра из блока 'Изменения в периоды'
        /// </summary>
        private ItemGroupViewModel<PeriodItemViewModel> _lastModificationPeriodsPanel;

        public ItemGroupViewModel<PeriodItemViewModel> LastModificationPeriodsPanel
        {
            get => _lastModificationPeriodsPanel;
            set
            {
                if (ReferenceEquals(_lastModificationPeriodsPanel, value))
                {
                    return;
                }
                UpdateFilterInputChangedNotifier(_lastModificationPeriodsPanel, value);
                _lastModificationPeriodsPanel = value;
                NotifyOfPropertyChange(() => LastModificationPeriodsPanel);
            }
        }

        /// <summary>
        /// Содержит значения фильтра из блока 'Тип файла'
        /// </summary>
        private FileTypeFiltersPanelViewModel _fileTypeFiltersPanel;

        public FileTypeFiltersPanelViewModel FileTypeFiltersPanel
        {
            get => _fileTypeFiltersPanel;
            set
            {
                if (ReferenceEquals(_fileTypeFiltersPanel, value))
                {
                    return;
                }
                UpdateFilterInputChangedNotifier(_fileTypeFiltersPanel, value);
                _fileTypeFiltersPanel = value;
                // Raises only PropertyChanged; swapping a panel does not raise FilterInputChanged
                // by itself.
                NotifyOfPropertyChange(() => FileTypeFiltersPanel);
            }
        }

        /// <summary>
        /// Detaches OnFilterInputChanged from the old panel and attaches it to the new one; either
        /// may be null, as when a panel is first assigned or is cleared.
        /// </summary>
        private void UpdateFilterInputChangedNotifier(INotifyFilterInputChanged oldNotifier, INotifyFilterInputChanged newNotifier)
        {
            if (oldNotifier != null)
            {
                oldNotifier.FilterInputChanged -= OnFilterInputChanged;
            }

            if (newNotifier != null)
            {
                newNotifier.FilterInputChanged += OnFilterInputChanged;
            }
        }

        /// <summary>
        /// Drops the cached filter so the next FilterParameters read rebuilds it from the panels,
        /// then re-raises with this view model as sender, so listeners see a single source.
        /// </summary>
        private void OnFilterInputChanged(object sender, EventArgs args)
        {
            _filterParameters = null;
            FilterInputChanged.Raise(this);
        }

        public event EventHandler FilterInputChanged;

        /// <summary>
        /// The checks short-circuit left to right, so each null test runs before that panel's
        /// HasErrors is read; for example, an initialized model with all panels present but
        /// TagsPanel reporting errors yields true at the third test.
        /// </summary>
        public bool HasErrors =>
            !_isInitialized ||
            TagsPanel == null || TagsPanel.HasErrors ||
            FileNamePartsPanel == null || FileNamePartsPanel.HasErrors ||
            NominalWaveLengthPanel == null || NominalWaveLengthPanel.HasErrors ||
            RelationTypePanel == null ||
            RelationTypePanel.HasErrors ||
            LastModificationPeriodsPanel == null ||
            LastModificationPeriodsPanel.HasErrors ||
            FileTypeFiltersPanel == null || FileTypeFiltersPanel.HasErrors;
    }
}
