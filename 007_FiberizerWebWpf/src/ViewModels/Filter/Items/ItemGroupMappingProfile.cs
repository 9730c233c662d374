using AutoMapper;
using FiberizerWeb.ViewModels.Filter.Items;
using System.Collections.Generic;

namespace FiberizerWeb.ViewModels.Filter
{
    public class ItemGroupMappingProfile<T, TItemViewModel> : Profile
        where TItemViewModel : class, INotifyFilterInputChanged, IUnique<TItemViewModel>, new()
    {
        private readonly IMapper _mapper;

        private void Map(IEnumerable<T> src, ItemGroupViewModel<TItemViewModel> dest)
        {
            dest.Items.Clear();
            foreach (var objectFromSource in src)
            {
                dest.AddItem(_mapper.Map<TItemViewModel>(objectFromSource));
            }
        }
    }
}
