/// <summary>
/// Enqueues time ranges and dequeues them through a bool-returning Try method.
/// </summary>
internal interface IDateQueue
{
    bool TryDequeue(out IArchiveTimeRange range);
    void Enqueue(IArchiveTimeRange range);
}
