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

    /// <summary>
    /// Its length as BinarySerializer writes it: the header, a 4-byte count and each pair's key and record.
    /// </summary>
    public int SerializedSize
    {
        get
        {
            int size = SerializationHelper.GetHeaderSize() + 4;
            foreach (var pair in Pairs)
            {
                size += ArchiveMediaDescriptionKey.SerializedSize + pair.Value.SerializedSize;
            }
            return size;
        }
    }
}
