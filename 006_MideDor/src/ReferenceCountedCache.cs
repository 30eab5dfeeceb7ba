/*
 * Keeps a process-wide map from string keys to an optional integer override and a reference count,
 * guarded by a lock on the dictionary. Acquire creates an entry or raises its count, and Release
 * lowers the count and drops the entry at zero, discarding any override along with it. The
 * override methods index the dictionary directly, so the key must be acquired first or they throw
 * KeyNotFoundException.
 */
using System.Collections.Generic;

class ReferenceCountedCache
{
    private static ReferenceCountedCache _instance;
    private static readonly object _instanceLock = new object();

    public static ReferenceCountedCache Instance
    {
        // This lazy creation is locked, so only one instance is ever created.
        get { lock (_instanceLock) { return _instance ?? (_instance = new ReferenceCountedCache()); } }
    }

    private readonly Dictionary<string, CacheEntry> _entries = new Dictionary<string, CacheEntry>();

    public void SetOverride(string key, int value)
    {
        lock (_entries)
        {
            _entries[key].OverrideValue = value;
        }
    }

    public bool TryGetOverride(string key, out int value)
    {
        lock (_entries)
        {
            int? overrideValue = _entries[key].OverrideValue;
            if (!overrideValue.HasValue)
            {
                // -1 is only a placeholder; callers must check the return value.
                value = -1;
                return false;
            }
            value = overrideValue.Value;
            return true;
        }
    }

    public void ClearOverride(string key)
    {
        lock (_entries)
        {
            _entries[key].OverrideValue = null;
        }
    }

    public void Release(string key)
    {
        lock (_entries)
        {
            CacheEntry entry = _entries[key];
            entry.ReferenceCount--;
            // A Release after the entry is gone, or for a key never acquired, throws
            // KeyNotFoundException from the indexer above.
            if (entry.ReferenceCount == 0)
            {
                _entries.Remove(key);
            }
        }
    }

    public void Acquire(string key)
    {
        lock (_entries)
        {
            CacheEntry entry;
            if (_entries.TryGetValue(key, out entry))
            {
                entry.ReferenceCount++;
                return;
            }
            _entries.Add(key, new CacheEntry { OverrideValue = null, ReferenceCount = 1 });
        }
    }

    private class CacheEntry
    {
        public int? OverrideValue;
        public int ReferenceCount;
    }
}
