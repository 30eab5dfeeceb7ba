using System;

using Gardalor;

/// <summary>
/// Параметры получения кадров с канала камеры.
/// </summary>
public class FramesProviderParams : ChannelParamsBase
{
    private Guid channelGuid;

    public Guid GetChannelId()
    {
        return channelGuid;
    }

    /// <summary>
    /// Set only in the constructor, so attach and detach decisions based on it always match.
    /// </summary>
    public bool IsSoundOn { get; private set; }

    public StreamTypes StreamType { get; private set; }

    public FramesProviderParams(Guid channelId, bool isSoundOn, StreamTypes streamType)
    {
        // Stored in the base ChannelParamsBase, not in channelGuid.
        ChannelId = channelId;
        IsSoundOn = isSoundOn;
        StreamType = streamType;
    }
}
