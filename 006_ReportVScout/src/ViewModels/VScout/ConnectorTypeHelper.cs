/*
 * Converts ConnectorType values to and from the strings in each member's JsonEnumStringAttribute,
 * using two lookup tables that are each built on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fiberizer.Common;

namespace FiberizerWeb.ViewModels.VScout
{
    public static class ConnectorTypeHelper
    {
        private static Dictionary<ConnectorType, string> _dict;
        private static Dictionary<string, ConnectorType> _dict2;

        public static string ConvertToString(this ConnectorType connectorType)
        {
            if (_dict == null)
                _dict = Enum.GetValues(typeof(ConnectorType))
                    .OfType<Enum>()
                    .Select(x => new
                    {
                        Key = (ConnectorType)x,
                        Value = x.GetAttribute<JsonEnumStringAttribute>().JsonEnumString
                    })
                    .ToDictionary(x => x.Key, x => x.Value);
            // A value that is not a declared member throws KeyNotFoundException.
            return _dict[connectorType];
        }

        public static ConnectorType ParseString(this string jsonEnumString)
        {
            // Keys ignore case, so strings that differ only in case reach the same member. Two
            // members whose strings match this way make ToDictionary throw ArgumentException.
            if (_dict2 == null)
                _dict2 = Enum.GetValues(typeof(ConnectorType))
                    .OfType<Enum>()
                    .Select(x => new
                    {
                        Key = (ConnectorType)x,
                        Value = x.GetAttribute<JsonEnumStringAttribute>().JsonEnumString
                    })
                    .ToDictionary(x => x.Value, x => x.Key, StringComparer.InvariantCultureIgnoreCase);
            // An unknown string throws KeyNotFoundException, and a null string throws
            // ArgumentNullException.
            return _dict2[jsonEnumString];
        }
    }
}
