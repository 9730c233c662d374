/*
 * Defines attributes that tag enum members with a display name or JSON string, plus reflection
 * helpers that read them. GetDisplayNameValue looks up the field named by the value's ToString and
 * returns the first DisplayNameAttribute text, or null. GetEnumHavingDisplayName does the reverse
 * by scanning every value of the enum type for an equal display name. GetAttribute fetches any
 * single attribute of a member.
 */
using System;
using System.Linq;

namespace Fiberizer.Common
{
    public class DisplayNameAttribute : Attribute
    {
        public string Value { get; }

        public DisplayNameAttribute(string displayName)
        {
            this.Value = displayName;
        }
    }

    public class JsonEnumStringAttribute : Attribute
    {
        public string JsonEnumString { get; }
        public JsonEnumStringAttribute(string jsonEnumString)
        {
            JsonEnumString = jsonEnumString;
        }
    }

    public class AllMembersInEnumHaveDisplayNameAttribute : Attribute
    {
        
    }

    public static class EnumExtensions
    {
        public static string GetDisplayNameValue(this System.Enum value)
        {
            // The lookup relies on ToString returning one declared member name.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DisplayNameAttribute), false) as DisplayNameAttribute[];
            if (attributes == null || !attributes.Any())
            {
                return null;
            }
            return attributes.First().Value;
        }

        /// <summary>
        /// T is constrained only to struct; a non-enum type reaches Enum.GetValues, which rejects
        /// it.
        /// </summary>
        public static object GetEnumHavingDisplayName<T>(this string displayName) where T : struct
        {
            return GetEnumHavingDisplayName(displayName, typeof(T));
        }

        public static object GetEnumHavingDisplayName(this string displayName, Type enumType)
        {
            // The result is a boxed enum value, or null when no member's display name matches
            // exactly; with duplicates the first in GetValues order wins.
            return Enum.GetValues(enumType)
                .OfType<Enum>()
                .FirstOrDefault(x => x.GetDisplayNameValue() == displayName);
        }

        public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var enumType = value.GetType();
            var name = Enum.GetName(enumType, value);
            // SingleOrDefault returns null when the member lacks the attribute and throws when it
            // carries more than one.
            return enumType.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }
    }
}
