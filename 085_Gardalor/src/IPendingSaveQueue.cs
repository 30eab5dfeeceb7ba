/*
 * Queues archive indexes for saving, dequeues one index together with a batch, and removes
 * specific entries.
 */
using System.Collections.Generic;
using Archive;

internal interface IPendingSaveQueue
{
    void Enqueue(ArchiveIndex index);
    bool TryDequeueBatch(out ArchiveIndex index, out List<ArchiveIndex> batch);
    void Remove(ArchiveIndex index);
}
