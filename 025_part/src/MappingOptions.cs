/*
 * Stores one registered mapping: its source and destination types, an optional activator that
 * builds the destination, an optional mapper that fills it in, and an optional base-map key. The
 * generic subclass takes typed delegates and wraps them into object-typed ones for the base class.
 * Mapper reads only those object-typed base members at run time. Callers still see the typed
 * originals through properties that hide the base ones. BaseMap is set after construction by the
 * base-map wrapper.
 */
using System;

namespace SimpleMapper
{
    public abstract class MappingOptions
    {
        protected MappingOptions(Type sourceType, Type destinationType, Action<object, object, MappingContext> mapper = null, Func<object, MappingContext, object> activator = null)
        {
            if (sourceType == null || destinationType == null)
                throw new ArgumentNullException();

            SourceType = sourceType;
            DestinationType = destinationType;
            Mapper = mapper;
            Activator = activator;
        }

        public Type SourceType { get; private set; }
        public Type DestinationType { get; private set; }

        public Action<object,object,MappingContext> Mapper { get; private set; }
        public Func<object, MappingContext, object> Activator { get; private set; }

        /// <summary>
        /// This is the key of the parent mapping, whose mapper MapRecursively runs before this
        /// one's; null ends the chain.
        /// </summary>
        public Tuple<Type,Type> BaseMap { get; internal set; }
    }

    public class MappingOptions<TSource, TDestination> : MappingOptions
    {
        public MappingOptions(Action<TSource, TDestination, MappingContext> mapper, Func<TSource, MappingContext, TDestination> activator)
            : base(typeof(TSource), typeof(TDestination), Wrap(mapper), Wrap(activator))
        {
            // These set the hiding typed properties, so the base members keep the wrapped
            // object-typed delegates.
            Mapper = mapper;
            Activator = activator;
        }

        private static Action<object, object, MappingContext> Wrap(Action<TSource, TDestination, MappingContext> func)
        {
            if (func == null)
                return null;
            // Casts each argument back to its declared type; an object of another runtime type
            // throws InvalidCastException.
            return (source, destination, context) => func((TSource)source, (TDestination)destination, context);
        } 

        private static Func<object, MappingContext, object> Wrap(Func<TSource, MappingContext, TDestination> func)
        {
            if (func == null)
                return null;
            return (source, context) => func((TSource)source, context);
        } 

        public new Action<TSource, TDestination, MappingContext> Mapper
        {
            get;
            private set;
        }

        public new Func<TSource, MappingContext, TDestination> Activator
        {
            get;
            private set;
        }
    }
}
