/*
 * Small helpers for the SOR serializer: rounding by a chosen method, attribute lookup, recognising
 * block types by their [Revision] fields and skipping a sequence past an item, plus the
 * serializer's exception type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brasazo.SharedCommons.SorSerialization
{
    internal static class U
    {
        public static double Round(RoundingMethod method, double value)
        {
            // Truncate cuts toward zero (-2.7 to -2); every other method rounds halves away from
            // zero (2.5 to 3, -2.5 to -3).
            return method == RoundingMethod.Truncate ? Math.Truncate(value) : Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }

    internal static class MemberInfoExtensions
    {
        public static T GetCustomAttribute<T>(MemberInfo member, bool inherit) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), inherit);
        }
    }

    internal static class SerializationExtensions
    {
        // A block is a type with [Revision] fields.
        public static bool IsBlock(this Type type)
        {
            // Primitives and arrays never count; only the instance fields declared on the type,
            // public or not, are checked.
            return !type.IsPrimitive && !type.IsArray && type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Any(f => f.IsDefined(typeof(RevisionAttribute), false));
        }

        public static IEnumerable<T> SkipTillAfter<T>(this IEnumerable<T> items, T item)
        {
            // Yields what follows the first match, e.g. [a,b,c,b] after b gives [c,b]; no match
            // gives an empty sequence.
            return items.SkipWhile(i => !Equals(i, item)).Skip(1);
        }
    }

    public class LorvarelSerializationException : Exception
    {
        public LorvarelSerializationException(string message) : base(message)
        {
        }
    }

    // Held by BinaryWriter, never read.
    internal sealed class PositionCatcher
    {
    }
}
