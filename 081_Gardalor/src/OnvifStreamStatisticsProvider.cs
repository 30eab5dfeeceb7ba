/*
 * Answers resolution, bitrate, frame rate and GOV length per channel and stream type from a cache
 * that a background thread, started in the constructor, refreshes. The thread waits a minute, then
 * every minute replaces each camera channel's entry with a snapshot of its per-stream statistics.
 * Before the first pass, and for unknown channels or missing or non-positive values, the getters
 * return fixed defaults: 1920x1080, 2000 kbps, 25 fps and GOV 50. Dispose only sets a flag the
 * thread checks between passes, so it may sleep up to a minute longer; the concurrent dictionary
 * lets getters read while the thread writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Util;
using Resolution = Gardalor.IpDevices.Util.Resolution;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Gardalor.Util;

// ReSharper disable once CheckNamespace
internal class OnvifStreamStatisticsProvider : IDisposable
{
    private const int DefaultBitrateKbps = 2000;
    private const int DefaultFrameRate = 25;
    private const int DefaultGovLength = 50;
    private readonly IRtChannelsProvider _rtChannelsProvider;
    /// <summary>
    /// Volatile so the worker thread sees the flag set by Dispose on another thread.
    /// </summary>
    private volatile bool _disposed;
    /// <summary>
    /// Entries are overwritten per pass but never removed, so a channel that stops being listed
    /// keeps its last snapshot.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ChannelStatisticsCache> _channelStatistics =
        new ConcurrentDictionary<Guid, ChannelStatisticsCache>();

    private static readonly Resolution DefaultResolution = new Resolution(1920, 1080);

    public OnvifStreamStatisticsProvider(IRtChannelsProvider rtChannelsProvider)
    {
        _rtChannelsProvider = rtChannelsProvider;
        ThreadWrapper.Run(StatisticsUpdatingWorkFunc, "OnvifServiceStreamStatisticsUpdater");
    }

    public void Dispose()
    {
        _disposed = true;
    }

    public Resolution GetResolution(Guid channelId, ChannelStreamTypes streamType)
    {
        StreamStatistics statistics;
        if (!TryGetVideoStreamStatistics(channelId, streamType, out statistics))
        {
            return DefaultResolution;
        }

        StreamSizeStatistic sizeStatistic;
        // An empty size counts as no data and yields the default.
        if (!statistics.TryGetStreamSize(out sizeStatistic) || sizeStatistic.Size == Int32Size.Empty)
        {
            return DefaultResolution;
        }

        return new Resolution(sizeStatistic.Size.Width, sizeStatistic.Size.Height);
    }

    public int GetBitrateKbps(Guid channelId, ChannelStreamTypes streamType)
    {
        StreamStatistics statistics;
        if (!TryGetVideoStreamStatistics(channelId, streamType, out statistics))
        {
            return DefaultBitrateKbps;
        }

        double bitrate;
        if (!statistics.TryGetAvgFrameBitrate5Sec(out bitrate) || bitrate <= 0)
        {
            return DefaultBitrateKbps;
        }

        // The value is divided by 1024 and multiplied by 8, then rounded; for example 262144
        // becomes 256 * 8 = 2048.
        return (int)Math.Round((bitrate / 1024) * 8);
    }

    public int GetFrameRate(Guid channelId, ChannelStreamTypes streamType)
    {
        StreamStatistics statistics;
        if (!TryGetVideoStreamStatistics(channelId, streamType, out statistics))
        {
            return DefaultFrameRate;
        }

        double framesInterval;
        if (!statistics.TryGetAvgFramesIntervalMs(out framesInterval) || framesInterval <= 0)
        {
            return DefaultFrameRate;
        }

        // Converts the average interval in milliseconds to frames per second, e.g. 40 ms gives 25
        // and 33.3 ms gives 30.
        return (int)Math.Round(1000 / framesInterval);
    }

    public int GetGovLength(Guid channelId, ChannelStreamTypes streamType)
    {
        StreamStatistics statistics;
        if (!TryGetVideoStreamStatistics(channelId, streamType, out statistics))
        {
            return DefaultGovLength;
        }

        double govInterval;
        // Both averages must exist and be positive, which also keeps the division below from
        // dividing by zero.
        var hasGovInterval = statistics.TryGetAvgGovIntervalMs(out govInterval) && govInterval > 0;
        double framesInterval;
        var hasFramesInterval = statistics.TryGetAvgFramesIntervalMs(out framesInterval) && framesInterval > 0;
        if (!hasGovInterval || !hasFramesInterval)
        {
            return DefaultGovLength;
        }

        // Frames per GOV, e.g. a 2000 ms GOV at 40 ms per frame gives 50.
        return (int)Math.Round(govInterval / framesInterval);
    }

    private bool TryGetVideoStreamStatistics(
        Guid channelId, ChannelStreamTypes videoStreamType, out StreamStatistics streamStatistics)
    {
        ChannelStatisticsCache cache;
        // Both the channel lookup and the stream lookup must succeed; otherwise the out value is
        // reset to null.
        if (_channelStatistics.TryGetValue(channelId, out cache) &&
            cache.TryGetStreamStatistics(videoStreamType, out streamStatistics))
        {
            return true;
        }

        streamStatistics = null;
        return false;
    }

    private void StatisticsUpdatingWorkFunc(ThreadArgs threadArgs)
    {
        try
        {
            // The first refresh happens a minute after construction, so earlier calls see only
            // defaults.
            System.Threading.Thread.Sleep(60000);
            while (threadArgs.IsNotCanceled && !_disposed)
            {
                try
                {
                    foreach (var channel in _rtChannelsProvider.GetAllRealTimeCameraChannels())
                    {
                        var cameraStatistics =
                            ChannelStatisticsCache.ExtractFrom(channel.GetStreamsStatistics());

                        // The indexer adds a new channel or replaces its previous snapshot in one
                        // step.
                        _channelStatistics[channel.ChannelId] = cameraStatistics;
                    }
                }
                catch (Exception ex)
                {
                    // A failure ends only the current pass; channels already updated in it keep
                    // their new snapshots, and the loop sleeps and retries.
                    ServerErrorLog.LogInfoWithException(ex,
                        "Failed to update stream statistics for ONVIF server");
                }

                System.Threading.Thread.Sleep(60000);
            }
        }
        catch (Exception ex)
        {
            // This outer handler also covers the sleeps, so anything escaping them ends the thread
            // after one log entry.
            ServerErrorLog.LogInfoWithException(ex,
                "Stream statistics updating thread for ONVIF server aborted");
        }
    }

    private class ChannelStatisticsCache
    {
        /// <summary>
        /// Filled only inside ExtractFrom before the cache is published, then only read, so a plain
        /// dictionary is used.
        /// </summary>
        private readonly Dictionary<ChannelStreamTypes, StreamStatistics> _streamStatistics =
            new Dictionary<ChannelStreamTypes, StreamStatistics>();

        /// <summary>
        /// Private so instances come only from ExtractFrom.
        /// </summary>
        private ChannelStatisticsCache()
        {
        }

        public static ChannelStatisticsCache ExtractFrom(ChannelStatistics channelStatistics)
        {
            var cache = new ChannelStatisticsCache();
            // Each StreamTypes value is mapped to its primary channel stream type, and only types
            // that have statistics are stored, so lookups for the rest fail and fall back to
            // defaults.
            foreach (var val in Enum.GetValues(typeof (StreamTypes)))
            {
                var channelStreamType = ((StreamTypes) val).ToPrimaryChannelType();
                StreamStatistics streamStatistics;
                if (channelStatistics.TryGetStreamStatistics(channelStreamType, out streamStatistics))
                {
                    cache._streamStatistics[channelStreamType] = streamStatistics;
                }
            }

            return cache;
        }

        public bool TryGetStreamStatistics(ChannelStreamTypes videoStreamType, out StreamStatistics streamStatistics)
        {
            return _streamStatistics.TryGetValue(videoStreamType, out streamStatistics);
        }
    }
}
