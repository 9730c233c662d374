/*
 * AutoMapper profile that converts a sequence of T into an ItemGroupViewModel of item view models
 * and back. The forward map keeps the runtime mapper from the context and rebuilds the group by
 * mapping each element to TItemViewModel and passing it to AddItem. That way each item is hooked
 * up and validated like a user-added one. The reverse map turns each item's inner view model back
 * into T. The same mapper must also hold maps between T and TItemViewModel.
 */
using AutoMapper;
using FiberizerWeb.ViewModels.Filter.Items;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels.Filter
{
    public class ItemGroupMappingProfile<T, TItemViewModel> : Profile
        where TItemViewModel : class, INotifyFilterInputChanged, IUnique<TItemViewModel>, new()
    {
        /// <summary>
        /// Assigned in AfterMap just before Map runs, so Map always uses the mapper of the mapping
        /// in progress.
        /// </summary>
        private IRuntimeMapper _mapper;

        public ItemGroupMappingProfile()
        {
            CreateMap<IEnumerable<T>, ItemGroupViewModel<TItemViewModel>>()
                .AfterMap((src, dest, context) => { _mapper = context.Mapper; Map(src, dest); });
            CreateMap<ItemGroupViewModel<TItemViewModel>, List<T>>()
                .ConvertUsing((src, dest, context) => src.Items.Select(x => context.Mapper.Map<T>(x.Item)).ToList());
        }

        private void Map(IEnumerable<T> src, ItemGroupViewModel<TItemViewModel> dest)
        {
            // The destination is rebuilt from scratch: mapping onto an existing group replaces its
            // contents, and an empty source leaves it empty.
            dest.Items.Clear();
            foreach (var objectFromSource in src)
            {
                dest.AddItem(_mapper.Map<TItemViewModel>(objectFromSource));
            }
        }
    }
}
