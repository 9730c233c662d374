using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleMapper
{
    public class Mapper
    {
        private readonly Dictionary<Tuple<Type, Type>, MappingOptions> _options
            = new Dictionary<Tuple<Type, Type>, MappingOptions>();

        static Mapper()
        {
            Global = new Mapper();
        }

        /// <summary>
        /// The global <c>Mapper</c> object, shared by all callers.
        /// </summary>
        public static Mapper Global { get; private set; }

        /// <summary>
        /// <para>
        /// Defines a new mapping that SimpleMapper can use when you call one of the <c>MapFrom</c> methods later on.
        /// </para>
        /// <para>
        /// A default way to map <c>TSource</c> instances to <c>TDestination</c> instances will be provided by SimpleMapper.
        /// You may optionally use other <c>CreateMap</c> overloads to create more complex mappings.
        /// </para>
        /// </summary>
        /// <returns>A <c>MappingOptions</c> object that can be used to modify the mapping options further.</returns>
        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            return CreateMapInternal<TSource, TDestination>(null, null);
        }

        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>(Action<TSource,TDestination,MappingContext> mapper)
            where TDestination : class
        {
            return CreateMapInternal(null, mapper);
        }

        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>(Func<TSource, MappingContext, TDestination> activator)
        {
            return CreateMapInternal(activator, null);
        }

        public MappingOptions<TSource, TDestination> CreateMap<TSource, TDestination>(Func<TSource, MappingContext, TDestination> activator, Action<TSource, TDestination, MappingContext> mapper)
            where TDestination : class
        {
            return CreateMapInternal(activator, mapper);
        }

        public MappingOptionsBaseMapWrapper<TSourceBase, TDestinationBase> BasedOn<TSourceBase,TDestinationBase>()
        {
            return new MappingOptionsBaseMapWrapper<TSourceBase, TDestinationBase>(this);
        }

        public TDestinationBase MapFrom<TSourceBase,TDestinationBase>(TSourceBase source)
        {
            return (TDestinationBase)MapFrom(source, typeof(TSourceBase), typeof(TDestinationBase));
        }

        public TDestinationBase MapFrom<TDestinationBase>(object source)
        {
            return (TDestinationBase)MapFrom(source, null, typeof(TDestinationBase));
        }

        /// <summary>
        /// <para>
        /// Creates a new instance of the given destination type for the given source object.
        /// </para>
        /// <para>
        /// The Activator function that was set up for this mapping during <c>CreateMap</c> will be used to create a new object. If no activator was defined, one will be created
        /// using <c>Activator.CreateInstance</c>.
        /// </para>
        /// <para>
        /// If this mapping was set up with a mapper function, that function will be called for this source and destination objects.
        /// In addition, if this mapping derives from another, the base mapping will be called recursively and its mapper function executed as well.
        /// </para>
        /// </summary>
        public object MapFrom(object source, Type sourceBaseType = null, Type destBaseType = null)
        {
            if (sourceBaseType != null && destBaseType != null && !IsMappingCreated(sourceBaseType, destBaseType))
            {
                throw new ArgumentException("Mapping from " + sourceBaseType.FullName + " to " + destBaseType?.ToString() + " does not exist");
            }

            MappingOptions mappingOptions;

            // If we have no source object, try to find the best mapping (one exists or superclass exists) for source type and destination type (void or given)
            if (source == null)
            {
                mappingOptions = FindBestMappingForNullSource(sourceBaseType, destBaseType);
            }
            // Otherwise, try to find the best mapping derived from source object type and destination type (void or given)
            else
            {
                mappingOptions = FindBestMapingForNonNullSource(sourceBaseType, destBaseType, source.GetType());
            }

            // Perform the mapping with mapping options found
            return MapFrom(source, mappingOptions);
        }

        /// <summary>
        /// Maps data from a source object to a destination object explicitly.
        /// </summary>
        public void Map(object source, object destination)
        {
            if (source == null || destination == null)
                throw new ArgumentNullException();

            var options = FindExactMapping(source.GetType(), destination.GetType());
            var context = new MappingContext(this);
            MapRecursively(source, destination, options, context);
        }

        private MappingOptions<TSource, TDestination> CreateMapInternal<TSource,TDestination>(Func<TSource, MappingContext, TDestination> activator, Action<TSource, TDestination, MappingContext> mapper)
        {
            var sourceType = typeof(TSource);
            var destType = typeof(TDestination);

            if (IsMappingCreated(sourceType, destType))
            {
                throw new ArgumentException("A map already created for the types provided");
            }

            var options = new MappingOptions<TSource, TDestination>(mapper, activator);
            AddMappingOptions(options);
            return options;
        }

        private object MapFrom(object source, MappingOptions mappingOptions)
        {
            var context = new MappingContext(this);
            var destination = CreateDestination(source, mappingOptions.DestinationType, context, mappingOptions.Activator);
            MapRecursively(source, destination, mappingOptions, context);
            return destination;
        }

        private void MapRecursively(object source, object destination, MappingOptions options, MappingContext context)
        {
            if (options.BaseMap != null)
            {
                var baseMapOptions = FindExactMapping(options.BaseMap.Item1, options.BaseMap.Item2);
                MapRecursively(source, destination, baseMapOptions, context);
            }
            if (options.Mapper != null && source != null && destination != null)
            {
                options.Mapper(source, destination, context);
            }
        }

        private bool IsMappingCreated(Type sourceType, Type destType)
        {
            var key = Tuple.Create(sourceType, destType);
            return _options.ContainsKey(key);
        }

        private void AddMappingOptions<TSource,TDestination>(MappingOptions<TSource,TDestination> mappingOptions)
        {
            var key = Tuple.Create(typeof(TSource), typeof(TDestination));
            _options[key] = mappingOptions;
        }

        private MappingOptions FindExactMapping(Type sourceType, Type destType)
        {
            var result = TryFindExactMapping(sourceType, destType);
            if (result == null)
                throw new ArgumentException("Mapping from " + sourceType.FullName + " to " + destType.FullName + " not found");
            return result;
        }

        private MappingOptions TryFindExactMapping(Type sourceType, Type destType)
        {
            if (sourceType == null || destType == null)
                return null;

            var key = Tuple.Create(sourceType, destType);
            if (!_options.ContainsKey(key))
                return null;

            return _options[key];
        }

        private MappingOptions FindBestMappingForNullSource(Type sourceBaseType, Type destBaseType)
        {
            // Can't do anything if both source and dest types are unknown
            if (sourceBaseType == null && destBaseType == null)
                throw new ArgumentException("Cannot find a best mapping for a null source, when both source and destination types are unknown");

            // Try to find mapping where either source or destination type (or both) are derived from given base types
            var matchItems = _options.Values.Where(o => IsDerived(o, sourceBaseType, destBaseType)).ToList();
            if (matchItems.Count == 1)
                return matchItems[0];

            // Cannot find a singular unique match - find reason
            var mappingName = (sourceBaseType != null ? " from " + sourceBaseType.FullName : "")
                + (destBaseType != null ? " to " + destBaseType.FullName : "");
            if (matchItems.Count == 0) // No match
                throw new ArgumentException("Mapping " + mappingName + " not found");
            if (destBaseType == null || !destBaseType.IsValueType) // Destination type is reference type or unknown - we can try to create a new destination object
            {
                if (matchItems.All(o => o.Activator == null))
                    // All mapping have no Activator, therefore can create new object using Activator.CreateInstance - use first match
                    return matchItems[0];
            }
            // Destination type is value type or known to have an activator - cannot create new object, so wouldn't know which one to return
            // In .NET, null is not a valid value for a value type
            throw new ArgumentException("Could not find best mapping " + mappingName + " for a null source");
        }

        private MappingOptions FindBestMapingForNonNullSource(Type sourceBaseType, Type destBaseType, Type realSourceType)
        {
            if (sourceBaseType != null && !sourceBaseType.IsAssignableFrom(realSourceType))
            {
                throw new ArgumentException("Source object (" + realSourceType.FullName + ") is not of type " + sourceBaseType.FullName);
            }

            var matchItems = _options.Values.Where(o => o.SourceType == realSourceType && IsDerived(o, sourceBaseType, destBaseType)).ToList();

            if (matchItems.Count == 1)
                return matchItems[0];

            var mappingName = (sourceBaseType != null ? " from " + sourceBaseType.FullName : "")
                + (destBaseType != null ? " to " + destBaseType.FullName : "");
            throw new ArgumentException(matchItems.Count == 0
                ? ("Mapping " + mappingName + " not found for an object of type " + realSourceType.FullName) // No match
                : ("Could not find best mapping " + mappingName + " for an object of type " + realSourceType.FullName)); // Multiple matches - cannot determine
        }

        private bool IsDerived(MappingOptions mapping, Type sourceBaseType, Type destBaseType)
        {
            // If source or destination types are given, check whether mapping is derived from them
            if ((mapping.SourceType == sourceBaseType || sourceBaseType == null) && (mapping.DestinationType == destBaseType || destBaseType == null))
                return true;

            // Source/destination types not given - like recursive call that came from top call, check whether we are out of code map hierarchy levels
            if (mapping.BaseMap == null)
                return false;

            // For recursive calls with no source/destination given, check whether codemap hierarchy branch derives from source/destination types
            if ((sourceBaseType != null && !sourceBaseType.IsAssignableFrom(mapping.SourceType))
                || (destBaseType != null && !destBaseType.IsAssignableFrom(mapping.DestinationType)))
                return false;

            // Resursive call
            var baseOptions = FindExactMapping(mapping.BaseMap.Item1, mapping.BaseMap.Item2);
            return IsDerived(baseOptions, sourceBaseType, destBaseType);
        }

        private static object CreateDestination(object source, Type destType, MappingContext context, Func<object,MappingContext,object> activator)
        {
            if (activator != null)
                return activator(source, context);
            if (source == null && !destType.IsValueType)
                return null;
            return Activator.CreateInstance(destType);
        }
    }
}
