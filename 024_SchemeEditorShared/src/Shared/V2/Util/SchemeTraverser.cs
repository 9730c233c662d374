/*
 * Indexes a scheme's elements by Id and answers which elements a given element connects to, either
 * forward along connections or backward when isReversed swaps source and target.
 */
using System.Collections.Generic;
using System.Linq;

namespace SchemeEditorShared.V2.Util
{
    public class SchemeTraverser
    {
        private readonly Scheme _scheme;
        private readonly Dictionary<int, SchemeElement> _elementsMap = new Dictionary<int, SchemeElement>();

        public SchemeTraverser(Scheme scheme)
        {
            if (scheme == null)
            {
                throw new System.ArgumentNullException();
            }
            _scheme = scheme;
            foreach (var element in scheme.Elements)
            {
                // A repeated Id keeps the last element.
                _elementsMap[element.Id] = element;
            }
        }

        public IEnumerable<SchemeElement> GetDestinations(int sourceId, bool isReversed)
        {
            // The query is lazy and scans Connections on each enumeration; a connection pointing
            // at an Id missing from Elements throws KeyNotFoundException at that point.
            return from connection in _scheme.Connections where sourceId == GetSourceId(connection, isReversed) select GetDestinationId(connection, isReversed) into destinationId select _elementsMap[destinationId];
        }

        public SchemeElement GetElement(int id)
        {
            // Throws KeyNotFoundException for an unknown id.
            return _elementsMap[id];
        }

        private static int GetSourceId(SchemeConnection connection, bool isReversed)
        {
            return isReversed ? connection.ToElement : connection.FromElement;
        }

        private static int GetDestinationId(SchemeConnection connection, bool isReversed)
        {
            return isReversed ? connection.FromElement : connection.ToElement;
        }
    }
}
