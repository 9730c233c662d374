/*
 * Converts between a node's nullable in/out splitter integers and SplitterRatio enum members,
 * using each member's display name of the form "AxB". Parsing looks the pair up in a dictionary
 * built once on first use, and setting writes both integers or clears both for NotPresent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fiberizer.Common;
using FiberizerApi.Shared.Models.LinkMap;

namespace FiberizerWeb.ViewModels.VScout
{
    public static class SplitterRatioHelper
    {
        /// <summary>
        /// Maps (in, out) pairs to members other than NotPresent. Tuple equality compares the
        /// values, so a fresh tuple finds the same entry.
        /// </summary>
        private static Dictionary<Tuple<int, int>, SplitterRatio> _dict;

        public static SplitterRatio ParseSplitterRatio(this ApiLinkMapNode node)
        {
            // If either side is missing, the result is NotPresent, even when the other side is
            // set.
            if(node.SplitterInRatio is null || node.SplitterOutRatio is null)
            {
                return SplitterRatio.NotPresent;
            }
            
            if (_dict is null)
            {
                // ToDictionary throws if two members share a display name.
                _dict = Enum.GetValues(typeof(SplitterRatio))
                    .OfType<Enum>()
                    .Where(x => (SplitterRatio) x != SplitterRatio.NotPresent)
                    .Select(x => new { Key = ConvertToTuple(((Enum) x).GetAttribute<DisplayNameAttribute>().Value), value = (SplitterRatio) x })
                    .ToDictionary(x => x.Key, x => x.value);
            }
            
            
            var tuple = new Tuple<int, int>(node.SplitterInRatio.Value, node.SplitterOutRatio.Value);
            // A pair with no matching member gives NotPresent rather than an exception.
            if (!_dict.TryGetValue(tuple, out var res))
            {
                return SplitterRatio.NotPresent;
            }

            return res;
        }

        public static void SetSplitterRatio(this ApiLinkMapNode node, SplitterRatio splitterRatio)
        {
            if(splitterRatio == SplitterRatio.NotPresent)
            {
                node.SplitterInRatio = null;
                node.SplitterOutRatio = null;
                return;
            }
            
            var tuple = ConvertToTuple(((Enum) splitterRatio).GetAttribute<DisplayNameAttribute>().Value);
            node.SplitterInRatio = tuple.Item1;
            node.SplitterOutRatio = tuple.Item2;
        }

        private static Tuple<int, int> ConvertToTuple(string displayName)
        {
            //1x64
            var parts = displayName.Split('x');
            // For example, "1x64" splits into "1" and "64", giving (1, 64). A name without exactly
            // this shape makes int.Parse or the index throw.
            return new Tuple<int, int>(int.Parse(parts[0]), int.Parse(parts[1]));
        }
    }
}
