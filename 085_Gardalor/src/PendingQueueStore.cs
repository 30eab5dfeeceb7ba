using System;
using System.Collections.Concurrent;
using System.Linq;
using Gardalor.NewArchive;
using ArchiveDescription = ArchiveMediaKey; // the write queue's key (WriteQueuePair.Provider): the chunk's stream description

/// <summary>
/// Класс PendingQueueStore представляет собой реализцию менеджера очередей.
/// 
/// Каждый видеоэлемент, поступающий на запись, попадает в очередь, которую создает данный класс. 
/// Очереди создаются по уникальным описаниям.
/// </summary>
internal class PendingQueueStore : IWriteStatusProvider
{
    /// <summary>
    /// One queue per description. GetOrAdd creates a queue on first request, so GetStatus never
    /// returns a missing queue.
    /// </summary>
    private readonly ConcurrentDictionary<ArchiveDescription, ConcurrentQueue<MediaChunk>>
        _descriptionConcurrentQueues = new ConcurrentDictionary<ArchiveDescription, ConcurrentQueue<MediaChunk>>();

    public int GetStatusCount()
    {
        // Sums the counts at enumeration time. The total can be stale while writers enqueue
        // concurrently.
        return _descriptionConcurrentQueues.Sum(slimQueue => slimQueue.Value.Count);
    }

    public WriteQueuePair GetStatus(ArchiveDescription description)
    {
        return new WriteQueuePair(_descriptionConcurrentQueues.GetOrAdd(description, desctonList => new ConcurrentQueue<MediaChunk>()), description);
    }

    /// <summary>
    /// True once GetStatus has been called for the description, even if its queue is now empty.
    /// </summary>
    public bool HasStatus(ArchiveDescription description)
    {
        return _descriptionConcurrentQueues.ContainsKey(description);
    }
}
