/*
 * Marks DateTime or nullable DateTime properties with a DateTimeKind, and the static Apply
 * rewrites those property values on an entity so that they carry that kind. Apply reads each
 * marked value by reflection and writes it back through DateTime.SpecifyKind, which changes only
 * the kind label and not the clock value.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Fiberizer.Dal.Context.Helper
{
    [AttributeUsage(AttributeTargets.Property)]
    class DateTimeKindAttribute : Attribute
    {
        private readonly DateTimeKind _kind;

        public DateTimeKindAttribute(DateTimeKind kind)
        {
            _kind = kind;
        }

        public DateTimeKind Kind
        {
            get { return _kind; }
        }

        public static void Apply(object entity)
        {
            // A null entity is ignored rather than throwing.
            if (entity == null)
            {
                return;
            }

            var properties = entity.GetType().GetProperties()
                                   .Where(x => x.PropertyType == typeof(DateTime) ||
                                               x.PropertyType == typeof(DateTime?));
            foreach (var property in properties)
            {
                var attribute = property.GetCustomAttribute<DateTimeKindAttribute>();
                if (attribute != null)
                {
                    // A non-nullable value is lifted to DateTime? so that both cases share one
                    // null check, and only a null nullable property is left unchanged.
                    var value = property.PropertyType == typeof(DateTime?)
                        ? (DateTime?)property.GetValue(entity)
                        : (DateTime)property.GetValue(entity);

                    if (value != null)
                    {
                        property.SetValue(entity, DateTime.SpecifyKind(value.Value, attribute.Kind));
                    }
                }
            }
        }
    }
}
