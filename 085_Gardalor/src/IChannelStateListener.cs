/*
 * Callbacks for a channel's removal, count change and time update, each keyed by channel Guid.
 */
using System;

internal interface IChannelStateListener
{
    void OnChannelRemoved(Guid channelId);
    void OnChannelCountChanged(Guid channelId, long count);
    void OnChannelTimeUpdated(Guid channelId, DateTime time);
}
