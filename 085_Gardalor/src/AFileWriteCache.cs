/*
 * Keeps one SyncHolder per FileKey in a concurrent dictionary, created on first request, so every
 * caller asking for the same key shares one lock object and writer field.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

internal class SynchronizerRegistry
{
    public SyncHolder GetSynchronizer(FileKey a)
    {
        if (!_synchronizers.TryGetValue(a, out SyncHolder result))
        {
            // When two threads race here, GetOrAdd returns whichever holder was stored first, so
            // both get the same instance and the other new one is discarded.
            result = _synchronizers.GetOrAdd(a, new SyncHolder());
        }
        return result;
    }

    public ICollection<FileKey> GetKeys()
    {
        return _synchronizers.Keys;
    }

    public IEnumerator<KeyValuePair<FileKey, SyncHolder>> GetEnumerator()
    {
        return _synchronizers.GetEnumerator();
    }

    private readonly ConcurrentDictionary<FileKey, SyncHolder> _synchronizers = new ConcurrentDictionary<FileKey, SyncHolder>();
}

internal class SyncHolder
{
    public IShrinkableArchive FileWriter;
    public int ReferenceCount;
    public bool IsWriting;
    public readonly object SyncRoot = new object();
    public int OwnerThreadId = -1;
}
