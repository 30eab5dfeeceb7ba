using System.Collections.Generic;

/// <summary>
/// A snapshot of a description registry (IDownloadRegistry.GetCurrentState): its keys with their records.
/// </summary>
internal class RecordTable
{
    public readonly KeyValuePair<ArchiveMediaDescriptionKey, StoredRecord>[] Pairs;

    public RecordTable(KeyValuePair<ArchiveMediaDescriptionKey, StoredRecord>[] pairs)
    {
        Pairs = pairs;
    }
}
