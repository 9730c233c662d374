/*
 * A dictionary whose entries expire when they are looked up. Every public method locks it. Each
 * entry records when it was added and when it was last read. TryGetValue and ContainsKey go
 * through TryGetLiveEntry, which removes an entry once either limit has passed. Nothing sweeps in
 * the background, so expired entries stay until looked up or removed.
 */
using System;
using System.Collections.Generic;

namespace FiberizerWeb.Utils
{
    // A cache whose entries go after a while unused or, at the latest, a while after they were added.
    public class HybridCache<TKey, TValue>
    {
        private readonly TimeSpan _slidingExpiration;
        private readonly TimeSpan _absoluteExpiration;
        private readonly Dictionary<TKey, Entry> _entries = new Dictionary<TKey, Entry>();

        public HybridCache(TimeSpan slidingExpiration, TimeSpan absoluteExpiration)
        {
            _slidingExpiration = slidingExpiration;
            _absoluteExpiration = absoluteExpiration;
        }

        public void Add(TKey key, TValue value)
        {
            lock (_entries)
            {
                var now = DateTime.UtcNow;
                // Re-adding a key replaces the entry and restarts both clocks.
                _entries[key] = new Entry { Value = value, Added = now, LastUsed = now };
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_entries)
            {
                value = default(TValue);
                if (!TryGetLiveEntry(key, out var entry))
                    return false;
                entry.LastUsed = DateTime.UtcNow;
                value = entry.Value;
                return true;
            }
        }

        /// <summary>
        /// Does not refresh LastUsed, so checking a key never extends its life, though it may
        /// remove an expired entry.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            lock (_entries)
                return TryGetLiveEntry(key, out _);
        }

        public void Remove(TKey key)
        {
            lock (_entries)
                _entries.Remove(key);
        }

        private bool TryGetLiveEntry(TKey key, out Entry entry)
        {
            if (!_entries.TryGetValue(key, out entry))
                return false;
            var now = DateTime.UtcNow;
            // Both limits are inclusive. Example: sliding 10 min, absolute 1 h. An entry read
            // every 5 minutes lives the full hour, and the first lookup after that removes it.
            if (now - entry.LastUsed <= _slidingExpiration && now - entry.Added <= _absoluteExpiration)
                return true;
            _entries.Remove(key);
            return false;
        }

        private class Entry
        {
            public TValue Value;
            public DateTime Added;
            public DateTime LastUsed;
        }
    }
}
