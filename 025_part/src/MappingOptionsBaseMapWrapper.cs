/*
 * Registers mappings linked to the TSourceBase-to-TDestinationBase mapping, so that mapping's
 * mapper runs before the derived one. Each CreateMap overload calls the Mapper's matching
 * overload, which registers the map and throws on a duplicate pair. It then stamps the base key
 * onto the returned options. The base mapping is not checked here, but it must be registered
 * before mapping, because FindExactMapping throws when it is missing.
 */
using System;

namespace SimpleMapper
{
    public class MappingOptionsBaseMapWrapper<TSourceBase,TDestinationBase>
    {
        private readonly Mapper _mapper;

        internal MappingOptionsBaseMapWrapper(Mapper mapper)
        {
            if (mapper == null)
                throw new ArgumentNullException("mapper");
            _mapper = mapper;
        }

        /// <summary>
        /// The constraints keep the derived pair assignable to the base pair, which IsDerived
        /// checks while walking up the chain.
        /// </summary>
        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>()
            where TSource : TSourceBase
            where TDestination : TDestinationBase
        {
            return SetBaseMap(_mapper.CreateMap<TSource, TDestination>());
        }

        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>(Action<TSource, TDestination, MappingContext> mapper)
            where TSource : TSourceBase
            where TDestination : class, TDestinationBase
        {
            return SetBaseMap(_mapper.CreateMap(mapper));
        }

        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>(Func<TSource, MappingContext, TDestination> activator)
            where TSource : TSourceBase
            where TDestination : TDestinationBase
        {
            return SetBaseMap(_mapper.CreateMap(activator));
        }

        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>(Func<TSource, MappingContext, TDestination> activator, Action<TSource, TDestination, MappingContext> mapper)
            where TSource : TSourceBase
            where TDestination : class, TDestinationBase
        {
            return SetBaseMap(_mapper.CreateMap(activator, mapper));
        }

        private MappingOptions<TSource, TDestination> SetBaseMap<TSource,TDestination>(MappingOptions<TSource,TDestination> options)
        {
            // The options object is the one already stored in the Mapper's dictionary, so lookups
            // see this key immediately.
            options.BaseMap = Tuple.Create(typeof(TSourceBase), typeof(TDestinationBase));
            return options;
        }

    }
}
