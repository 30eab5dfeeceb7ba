/*
 * Accepts one media chunk for a given channel Guid.
 */
using Gardalor.NewArchive;
using System;

internal interface IChannelSink
{
    void Submit(Guid channelId, MediaChunk chunk);
}
