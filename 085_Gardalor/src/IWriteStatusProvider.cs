/// <summary>
/// Reports a count of write statuses and lets callers check for and fetch one status per media key.
/// </summary>
internal interface IWriteStatusProvider
{
    int GetStatusCount();
    WriteQueuePair GetStatus(ArchiveMediaKey item);
    bool HasStatus(ArchiveMediaKey item);
}
