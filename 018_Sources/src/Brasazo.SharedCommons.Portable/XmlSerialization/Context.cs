/*
 * Keeps a reflection cache for XML serialization: one TypeInfo per type, holding its alias (the
 * type's Name), its readable properties as PropInfo and an optional one-argument constructor, plus
 * converters between simple values and strings. Registration methods chain and mark properties as
 * constructor arguments or ignored. GetType resolves an alias by searching outward from the cached
 * types and caches every type it visits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Brasazo.SharedCommons.XmlSerialization
{
    /// <summary>
    /// What XmlSerializer knows of the types it writes and reads: their aliases (type names), properties and constructors,
    /// the converters of simple types (written as attributes or text) and the properties to leave out.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// Each type gets one TypeInfo, so flags set by registration stay on the same PropInfo
        /// objects that later lookups return.
        /// </summary>
        private readonly Dictionary<Type, TypeInfo> _types = new Dictionary<Type, TypeInfo>();
        /// <summary>
        /// The first type cached under a Name keeps the alias; a later type with the same Name in
        /// another namespace cannot be found by alias.
        /// </summary>
        private readonly Dictionary<string, TypeInfo> _aliases = new Dictionary<string, TypeInfo>();
        /// <summary>
        /// Keyed by exact type: ConvertToString looks up value.GetType(), so a converter for a base
        /// type does not cover its subclasses.
        /// </summary>
        private readonly Dictionary<Type, IConverter> _converters = new Dictionary<Type, IConverter>();

        public Context RegisterConverter<T>(Func<T, string> toString, Func<string, T> fromString)
        {
            _converters[typeof(T)] = new Converter<T>(toString, fromString);
            return this;
        }

        public Context RegisterKnownType<T>()
        {
            GetTypeInfo(typeof(T));
            return this;
        }

        /// <summary>A type built by its constructor of one argument, the value of the given property.</summary>
        public Context RegisterKnownType<T>(Expression<Func<T, object>> ctorProperty)
        {
            var type = GetTypeInfo(typeof(T));
            var property = type.GetProperty(ctorProperty);
            property.IsCtor = true;
            // Null when T has no public constructor taking the property's type; Automate then
            // builds the object by its default constructor or takes the owner's existing value.
            type.Ctor = typeof(T).GetConstructor(new[] { property.PropertyType });
            return this;
        }

        public Context RegisterIgnore<T>(Expression<Func<T, object>> property)
        {
            // GetType does not follow ignored properties when searching for aliases.
            GetTypeInfo(typeof(T)).GetProperty(property).IsIgnored = true;
            return this;
        }

        public TypeInfo GetTypeOf(object graph)
        {
            return GetTypeInfo(graph.GetType());
        }

        /// <summary>The type of an alias: a registered type or one reached from them through properties and collection items.</summary>
        public TypeInfo GetType(string alias)
        {
            // Breadth-first search from every cached type; each visited type is cached, which
            // registers its alias, and the loop test ends the search. E.g. with Doc holding a
            // List<Item> property, GetType("Item") visits Doc, then List<Item>, whose
            // IEnumerable<Item> queues Item.
            TypeInfo result;
            var seen = new HashSet<Type>();
            var queue = new Queue<Type>(_types.Keys);
            while (!_aliases.TryGetValue(alias, out result))
            {
                if (queue.Count == 0)
                    throw new InvalidOperationException("Unknown type " + alias);
                var type = queue.Dequeue();
                // seen stops cycles; strings, primitives, enums and converted types are leaves
                // whose properties are not followed.
                if (!seen.Add(type) || type == typeof(string) || type.IsPrimitive || HasConverterFor(type))
                    continue;
                var info = GetTypeInfo(type);
                foreach (var p in info.Properties.Where(p => !p.IsIgnored))
                    queue.Enqueue(p.PropertyType);
                foreach (var i in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
                    queue.Enqueue(i.GetGenericArguments()[0]);
            }
            return result;
        }

        public bool HasConverterFor(Type type)
        {
            // Enums count as converted although none is registered: ConvertFromString parses them
            // with Enum.Parse, and ConvertToString writes their names.
            return type.IsEnum || _converters.ContainsKey(type);
        }

        public string ConvertToString(object value)
        {
            IConverter converter;
            // null is written as an empty string, which reads back as "" for a string property
            // rather than null.
            if (value == null)
                return string.Empty;
            if (_converters.TryGetValue(value.GetType(), out converter))
                return converter.ToString(value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object ConvertFromString(Type type, string value)
        {
            IConverter converter;
            // A Nullable<T> target uses T's converter or parsing, so int? reads "5" as 5.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (_converters.TryGetValue(type, out converter))
                return converter.FromString(value);
            if (type.IsEnum)
                return Enum.Parse(type, value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public bool IsIgnored(PropInfo propInfo)
        {
            return propInfo.IsIgnored;
        }

        // No registered property is written as the content of its owner or filled in an object its owner creates.
        public bool IsContentProperty(PropInfo propInfo)
        {
            return false;
        }

        public bool IsAutocreate(PropInfo propInfo)
        {
            return false;
        }

        private TypeInfo GetTypeInfo(Type type)
        {
            TypeInfo info;
            if (!_types.TryGetValue(type, out info))
            {
                _types[type] = info = new TypeInfo(type);
                if (!_aliases.ContainsKey(info.Alias))
                    _aliases[info.Alias] = info;
            }
            return info;
        }

        public sealed class TypeInfo
        {
            private object _defaultInstance;

            public TypeInfo(Type type)
            {
                Type = type;
                Alias = type.Name;
                // Public instance properties, inherited ones included, that take no index and have
                // a public getter; setters are optional.
                Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                    .Select(p => new PropInfo(this, p))
                    .ToList();
            }

            public Type Type { get; private set; }
            public string Alias { get; private set; }
            public List<PropInfo> Properties { get; private set; }

            /// <summary>The constructor taking the value of the ctor property; null when the type is built by its default constructor.</summary>
            public ConstructorInfo Ctor { get; set; }

            public bool HasDefaultCtor => Type.IsValueType || Type.GetConstructor(Type.EmptyTypes) != null;

            /// <summary>An instance made by the default constructor; null when there is none.</summary>
            public object DefaultInstance => _defaultInstance ?? (_defaultInstance = HasDefaultCtor ? Activator.CreateInstance(Type) : null);

            public PropInfo GetProperty(string name)
            {
                return Properties.Single(p => p.Name == name);
            }

            internal PropInfo GetProperty(LambdaExpression property)
            {
                // Boxing a value-type property to object wraps it in a Convert node, e.g. x =>
                // x.Count, so the member sits in the operand.
                var body = property.Body as UnaryExpression;
                return GetProperty(((MemberExpression)(body != null ? body.Operand : property.Body)).Member.Name);
            }

            /// <summary>
            /// Lets a TypeInfo be passed where a Type is expected, as in
            /// Activator.CreateInstance(type) in Automate.
            /// </summary>
            public static implicit operator Type(TypeInfo typeInfo)
            {
                return typeInfo.Type;
            }
        }

        public sealed class PropInfo
        {
            private readonly TypeInfo _owner;
            private readonly PropertyInfo _property;

            public PropInfo(TypeInfo owner, PropertyInfo property)
            {
                _owner = owner;
                _property = property;
            }

            public string Name => _property.Name;
            public Type PropertyType => _property.PropertyType;
            /// <summary>
            /// For PropInfos built by TypeInfo this is always true, since its constructor keeps
            /// only properties with public getters.
            /// </summary>
            public bool CanRead => _property.GetGetMethod() != null;
            /// <summary>
            /// A private or missing setter counts as not writable; Automate's Give then skips
            /// setting the property.
            /// </summary>
            public bool CanWrite => _property.GetSetMethod() != null;
            public bool IsCtor { get; set; }
            public bool IsIgnored { get; set; }

            /// <summary>The value on an instance made by the default constructor (default of the type without one): not written.</summary>
            public object DefaultValue
            {
                get
                {
                    var instance = _owner.DefaultInstance;
                    if (instance != null)
                        return _property.GetValue(instance);
                    // Without a default instance, value types give their zero value, e.g. 0 for
                    // int, and reference types give null.
                    return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
                }
            }

            public object GetValue(object target)
            {
                return _property.GetValue(target);
            }

            public void SetValue(object target, object value)
            {
                _property.SetValue(target, value);
            }
        }

        private sealed class Converter<T> : IConverter
        {
            private readonly Func<T, string> _toString;
            private readonly Func<string, T> _fromString;

            public Converter(Func<T, string> toString, Func<string, T> fromString)
            {
                _toString = toString;
                _fromString = fromString;
            }

            public string ToString(object value)
            {
                return _toString((T)value);
            }

            public object FromString(string value)
            {
                return _fromString(value);
            }
        }
    }
}
