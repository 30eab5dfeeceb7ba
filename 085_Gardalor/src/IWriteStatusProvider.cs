internal interface IWriteStatusProvider
{
    int GetStatusCount();
    WriteQueuePair GetStatus(ChannelItem item);
    bool HasStatus(ChannelItem item);
}
