/*
 * Registers StoredRecord values under description keys and looks them up by media or description
 * key. It lists thinning layers for a media key and saves or restores its whole state as a
 * RecordTable.
 */
using System.Collections.Generic;

internal interface IDownloadRegistry
{
    void Register(ArchiveMediaDescriptionKey key, StoredRecord record);
    bool TryGetEntry(ArchiveMediaKey item, out StoredRecord record);
    bool TryGetEntry(ArchiveMediaDescriptionKey key, out StoredRecord record);
    List<ThinningLayer> GetEntries(ArchiveMediaKey item);
    RecordTable GetCurrentState();
    void RestoreState(RecordTable state);
}
