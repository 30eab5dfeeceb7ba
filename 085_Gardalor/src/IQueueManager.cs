/// <summary>
/// Менеджер очередей записи: одна очередь кадров на описание потока. Written from its implementation
/// (issue 25, 085 PendingQueueStore.cs); the key is the write queue's key, the chunk's stream description
/// (<see cref="WriteQueuePair.Provider"/>).
/// </summary>
internal interface IQueueManager
{
    int GetStatusCount();

    WriteQueuePair GetStatus(ArchiveMediaKey description);

    bool HasStatus(ArchiveMediaKey description);
}
