/*
 * Immutable holder that pairs a session GUID and a channel GUID with an enabled flag, all fixed by
 * the constructor and exposed read-only.
 */
using System;

internal class ChannelIdentity {
    private readonly Guid _sessionId;
    private readonly Guid _channelId;
    private readonly bool _isEnabled;

    public ChannelIdentity(Guid workerId, Guid channelId, bool bHotChannel) {
        _sessionId = workerId;
        _channelId = channelId;
        _isEnabled = bHotChannel;
    }

    public Guid SessionId => _sessionId;
    public Guid ChannelId => _channelId;
    public bool IsEnabled => _isEnabled;
}
