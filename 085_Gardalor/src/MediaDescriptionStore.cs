/*
 * A registry of StoredRecord values keyed by description key and backed by a ConcurrentDictionary,
 * so concurrent callers can register and look up records. Lookups either target one exact key or
 * scan indices 0 to 2 of a media key. GetCurrentState snapshots the pairs into a RecordTable, and
 * RestoreState registers them back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
internal class MediaDescriptionStore : IDownloadRegistry
{
    private readonly ConcurrentDictionary<ArchiveMediaDescriptionKey, StoredRecord> _records = new System.Collections.Concurrent.ConcurrentDictionary<ArchiveMediaDescriptionKey, StoredRecord>();
    public void Register(ArchiveMediaDescriptionKey key, StoredRecord info)
    {
        if (info == null)
        {
            throw new System.ArgumentNullException("info");
        }
        // Assigning through the indexer replaces any existing record for the same key instead of
        // throwing.
        this._records[key] = info;
    }
    public bool TryGetEntry(ArchiveMediaKey archiveMediaDescriptionKey, out StoredRecord archiveMediaDescriptionInfo)
    {
        // Returns the record at the lowest index present, e.g. with records at indices 1 and 2 it
        // returns the one at index 1.
        foreach (ArchiveMediaDescriptionKey key in ArchiveMediaDescriptionKey.GetKeysForArchive(archiveMediaDescriptionKey))
        {
            StoredRecord value;
            if (this._records.TryGetValue(key, out value))
            {
                archiveMediaDescriptionInfo = value;
                return true;
            }
        }
        // On a miss the out value is the empty record, not null.
        archiveMediaDescriptionInfo = StoredRecord.EmptyRecord;
        return false;
    }
    public bool TryGetEntry(ArchiveMediaDescriptionKey archiveMediaDescriptionKey, out StoredRecord archiveMediaDescriptionInfo)
    {
        if (this._records.TryGetValue(archiveMediaDescriptionKey, out archiveMediaDescriptionInfo))
        {
            return true;
        }
        archiveMediaDescriptionInfo = StoredRecord.EmptyRecord;
        return false;
    }
    public List<ThinningLayer> GetEntries(ArchiveMediaKey archiveMediaDescriptionKey)
    {
        List<ThinningLayer> list = new List<ThinningLayer>();
        // Adds the Layer of each record present, in index order, so the list holds between zero
        // and three items.
        foreach (ArchiveMediaDescriptionKey key in ArchiveMediaDescriptionKey.GetKeysForArchive(archiveMediaDescriptionKey))
        {
            StoredRecord value;
            if (this.TryGetEntry(key, out value))
            {
                list.Add(value.Layer);
            }
        }
        return list;
    }
    public RecordTable GetCurrentState()
    {
        // ToArray takes a point-in-time copy of the pairs, so later writes do not change the
        // returned table.
        return new RecordTable(this._records.ToArray());
    }
    public void RestoreState(RecordTable state)
    {
        // Restoring merges: keys missing from the state are kept, matching keys are overwritten,
        // and a null value makes Register throw after the earlier pairs are already applied.
        foreach (KeyValuePair<ArchiveMediaDescriptionKey, StoredRecord> keyValuePair in state.Pairs)
        {
            this.Register(keyValuePair.Key, keyValuePair.Value);
        }
    }
}
