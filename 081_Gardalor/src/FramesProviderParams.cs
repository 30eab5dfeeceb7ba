/*
 * Immutable set of channel id, sound flag and stream type; ArchiveFramesProvider reads the last
 * two to decide which video and audio streams to attach.
 */
using System;

using Gardalor;

/// <summary>
/// Параметры получения кадров с канала камеры.
/// </summary>
public class FramesProviderParams : ChannelParamsBase
{
    public Guid GetChannelId()
    {
        return ChannelId;
    }

    public bool IsSoundOn { get; private set; }

    public StreamTypes StreamType { get; private set; }

    public FramesProviderParams(Guid channelId, bool isSoundOn, StreamTypes streamType)
    {
        ChannelId = channelId;
        IsSoundOn = isSoundOn;
        StreamType = streamType;
    }
}
