/*
 * Service contract for listing channel Guids, reading each channel's name, priority and path,
 * creating new Guids, checking names, and reporting readiness and a description.
 */
using System;
using System.Collections.Generic;

public interface IChannelDirectory : Gardalor.IService
{
    IEnumerable<Guid> GetChannelIds();
    string GetChannelName(Guid channelId);
    int GetChannelPriority(Guid channelId);
    Guid CreateChannelId();
    bool HasChannel(string name);
    bool IsReady();
    string GetName();
    string GetDescription();
    string GetChannelPath(Guid channelId);
}
