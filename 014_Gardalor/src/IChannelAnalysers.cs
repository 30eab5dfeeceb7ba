/*
 * Query surface over the set of channel analysers. It offers snapshots of all, active, idle or
 * faulted analysers, per-channel state checks and lookups by channel id, and FindOrCreateAnalyser,
 * whose optional flags default to computing motion blocks in advance.
 */
using System;
using System.Collections.Generic;
using Gardalor;

interface IChannelAnalysers : IService
{
    IReadOnlyCollection<ChannelAnalyser> GetAnalysers();

    IReadOnlyCollection<ChannelAnalyser> GetActiveAnalysers();

    IReadOnlyCollection<ChannelAnalyser> GetIdleAnalysers();

    IReadOnlyCollection<ChannelAnalyser> GetFaultedAnalysers();

    bool HasAnalyser(Guid channelId);
    bool IsChannelRunning(Guid analysedChannelGuid);
    bool IsChannelStopped(Guid channelId);

    ChannelAnalyser FindActiveAnalyser(Guid channelId);
    ChannelAnalyser FindIdleAnalyser(Guid channelId);
    ChannelAnalyser FindChannelAnalyser(Guid channelId);

    ChannelAnalyser FindOrCreateAnalyser(Guid channelId, bool calculateMotionBlocksInAdvance = true, bool isRestored = false, bool isReplicationArchive = false);
}
