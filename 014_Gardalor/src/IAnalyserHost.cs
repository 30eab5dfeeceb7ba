using System;
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;

/// <summary>
/// Combines analyser queries with the lifecycle and control calls for every channel's analyser.
/// </summary>
interface IAnalyserHost : IChannelAnalysers, IService
{
    void SetAnalysersEnabled(bool offlineMode);

    void InitializeAnalysersFabric(ArchiveWriter archiveWriter, ArchiveSynchronizer archiveSynchronizing, IReplicationArchiveProvider replicationArchiveProvider);

    ChannelAnalyser CreateAndAddChannelAnalyser(Guid channelId, ServerEventReceiver serverEventReceiver, ChannelInServerType channelType);

    void StartAll();
    void StopAll();

    void Reinitialize();

    void Shutdown();

    /// <summary>
    /// Waits for every analyser to stop, up to count milliseconds in all.
    /// </summary>
    void SetChannelLimit(int count);

    /// <summary>
    /// The per-channel calls take the channel id used by the query methods.
    /// </summary>
    void StopChannel(Guid channelId);
    void StartChannel(Guid channelId);
    void RestartChannel(Guid channelId);

    void Pause();
    void Resume();
    void Flush();

    /// <summary>
    /// Every analyser is told to stop taking frames (without waiting), and to stop analysing so it sends no more events.
    /// </summary>
    void StopReceiving();
    void StopSending();
}
