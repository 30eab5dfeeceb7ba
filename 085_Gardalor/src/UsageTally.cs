/*
 * Sums byte counts per chunk start key under one lock, and readers get either a snapshot
 * enumerator or one key's total.
 */
using System.Collections.Generic;

class UsageTally
{
    private readonly object syncRoot = new object();
    private readonly Dictionary<ChunkStartKey, long> bytesByChunk = new Dictionary<ChunkStartKey, long>();
    public void AddBytes(ChunkStartKey chunkStartTime, long chunkSizeInBytes)
    {
        lock (syncRoot)
        {
            // A null key is dropped here, since Dictionary rejects null keys.
            if (chunkStartTime == null)
            {
                return;
            }
            if (bytesByChunk.ContainsKey(chunkStartTime))
            {
                // Repeated keys add up: 100 and then 50 bytes for one key store 150.
                bytesByChunk[chunkStartTime] += chunkSizeInBytes;
            }
            else
            {
                bytesByChunk.Add(chunkStartTime, chunkSizeInBytes);
            }
        }
    }

    /// <summary>
    /// The enumerator walks a copy taken under the lock, so an AddBytes during enumeration
    /// does not affect it.
    /// </summary>
    public Dictionary<ChunkStartKey, long>.Enumerator GetEntries()
    {
        lock (syncRoot)
        {
            return new Dictionary<ChunkStartKey, long>(bytesByChunk).GetEnumerator();
        }
    }
    public bool TryGetBytes(ChunkStartKey chunkStartTime, out long chunkSizeInBytes)
    {
        lock (syncRoot)
        {
            // There is no null check here, and Dictionary.TryGetValue throws ArgumentNullException
            // on a null key.
            return bytesByChunk.TryGetValue(chunkStartTime, out chunkSizeInBytes);
        }
    }
}
