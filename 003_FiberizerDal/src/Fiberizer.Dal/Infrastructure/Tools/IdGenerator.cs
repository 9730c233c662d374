/*
 * Hands out GUIDs built from a fixed prefix and a twelve-digit decimal counter, skipping any value
 * already in the set of taken IDs seeded by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fiberizer.Dal.Infrastructure.Tools
{
    public class IdGenerator
    {
        int _freeIndex;
        readonly HashSet<string> _hashSet;

        public IdGenerator(IEnumerable<Guid> guids)
        {
            _hashSet = new HashSet<string>(guids.Select(x => x.ToString("D")));
        }

        public void Free(Guid guid)
        {
            _hashSet.Remove(guid.ToString("D"));
        }

        public Guid Next()
        {
            string gen;
            while (true)
            {
                // Index 5 gives 11111111-1111-1111-1111-000000000005; the counter only grows, so a
                // freed value below it is not issued again.
                gen = $"11111111-1111-1111-1111-{_freeIndex:000000000000}";
                if (!_hashSet.Contains(gen))
                {
                    break;
                }
                _freeIndex++;
            }
            _hashSet.Add(gen);
            return Guid.Parse(gen);
        }
    }
}
