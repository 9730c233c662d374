/*
 * Lazily splits any sequence into consecutive lists of up to BatchSize items, so 45 items give 20,
 * 20, 5; an empty sequence yields nothing.
 */
using System.Collections.Generic;

namespace FiberizerWeb
{
    public static class MoreLinq
    {
        /// <summary>
        /// Shared by every caller, and read again each time a new batch is started.
        /// </summary>
        public static int BatchSize = 20;
        public static IEnumerable<List<T>> Batch<T>(this IEnumerable<T> sequence) {
            var batch = new List<T>(BatchSize);
            using (var enumerator = sequence.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    batch.Add(enumerator.Current);
                    // Takes at most BatchSize − 1 more items, since the outer MoveNext already
                    // supplied the first one.
                    for (var i = 0; i < BatchSize - 1 && enumerator.MoveNext(); i++) {
                        batch.Add(enumerator.Current);
                    }
                    yield return batch;
                    // Starts a fresh list so callers holding a yielded batch don't see it change.
                    batch = new List<T>(BatchSize);
                }
            }
        }
    }
}
