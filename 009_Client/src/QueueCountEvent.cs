/*
 * Immutable record of one count reading: when it was taken, the count, and the Guid of the channel
 * it came from, all fixed in the constructor.
 */
using System;
using System.Diagnostics;

internal class QueueCountEvent
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DateTime _eventTime;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _count;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Guid _channelId;
    public DateTime EventTime
    {
        get => _eventTime;
    }
    public int Count
    {
        get => _count;
    }
    public Guid ChannelId
    {
        get => _channelId;
    }
    /// <summary>
    /// The readonly fields can be assigned only here.
    /// </summary>
    public QueueCountEvent(DateTime eventTime, int count, Guid channelId)
    {
        _eventTime = eventTime;
        _count = count;
        _channelId = channelId;
    }
}
