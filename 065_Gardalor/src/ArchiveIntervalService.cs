/*
 * Looks up archive intervals for a set of channels and only asks the archive client for time
 * ranges that the local cache does not yet cover. GetIntervalsAsync first checks that some server
 * supports archive intervals. It then compares the requested range with the cached intervals'
 * latest start and earliest end, and fetches the range before, after, around or across those
 * bounds. GetArchiveIntervalsInternal does each fetch and adds the results to the shared
 * ChannelIntervalStore. After the support check, each path returns the cache filtered to the
 * requested channels.
 */
using Gardalor.Archiving;
using Gardalor.ClientServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal sealed class ArchiveIntervalService
{
    private readonly IArchiveClient _archiveClient;
    private readonly IServerClient _serverClient;
    /// <summary>
    /// Lives as long as the service and is only added to here, so intervals gathered by earlier
    /// calls shape which ranges later calls fetch.
    /// </summary>
    private readonly ChannelIntervalStore _archiveIntervalCache;

    public ArchiveIntervalService(IArchiveClient archiveClient, IServerClient serverClient)
    {
        _archiveClient = archiveClient;
        _serverClient = serverClient;
        _archiveIntervalCache = new ChannelIntervalStore();
    }

    public async Task<List<ArchiveDateTimeInterval>> GetIntervalsAsync(List<Guid> channelsIds, DateTime startTime, DateTime endTime)
    {
        var galsaVels = await _serverClient.GetServerInfosAsync();
        // Null entries are skipped, and an empty server list counts as no support, so the method
        // returns an empty list without touching the cache.
        var isSupportArchiveIntervals = galsaVels.Any(serverInfoEx => serverInfoEx != null && serverInfoEx.IsArchiveIntervalsSupported);
        if (!channelsIds.Any() || !isSupportArchiveIntervals)
            return new List<ArchiveDateTimeInterval>();

        if (!GetArchiveIntervalsFromCache(channelsIds).Any())
        {
            await GetArchiveIntervalsInternal(channelsIds, startTime, endTime);
            return GetArchiveIntervalsFromCache(channelsIds);
        }

        // Either bound is null when some requested channel has no cached interval, and that case
        // falls through to a full reload of the requested range.
        var latestIntervalStart = GetIntervalWithMaxStartTime(channelsIds);
        var earliestIntervalEnd = GetIntervalWithMinEndTime(channelsIds);

        if (latestIntervalStart == null || earliestIntervalEnd == null)
        {
            await GetArchiveIntervalsInternal(channelsIds, startTime, endTime);
            return GetArchiveIntervalsFromCache(channelsIds);
        }

        if (ArchiveIntervalChecks.IsRangeOutsideIntervals(startTime, endTime, latestIntervalStart, earliestIntervalEnd))
        {
            // Two fetches fill both sides: from startTime up to the latest cached start, and from
            // the earliest cached end on to endTime.
            await GetArchiveIntervalsInternal(channelsIds, startTime, latestIntervalStart.StartArchiveDateTime);
            await GetArchiveIntervalsInternal(channelsIds, earliestIntervalEnd.EndArchiveDateTime, endTime);
            return GetArchiveIntervalsFromCache(channelsIds);
        }

        var startTimeBeforeIntervals = ArchiveIntervalChecks.IsBeforeIntervalStart(startTime, latestIntervalStart);
        var endTimeAfterIntervals = ArchiveIntervalChecks.IsAfterIntervalEnd(endTime, earliestIntervalEnd);

        // The start gap is checked first, so when both flags are true only the range before the
        // cached intervals is fetched on this call.
        if (startTimeBeforeIntervals)
        {
            await GetArchiveIntervalsInternal(channelsIds, startTime, latestIntervalStart.StartArchiveDateTime);
            return GetArchiveIntervalsFromCache(channelsIds);
        }

        if (endTimeAfterIntervals)
        {
            await GetArchiveIntervalsInternal(channelsIds, earliestIntervalEnd.EndArchiveDateTime, endTime);
            return GetArchiveIntervalsFromCache(channelsIds);
        }

        if (ArchiveIntervalChecks.HasIntervalGap(startTime, endTime, GetArchiveIntervalsFromCache(channelsIds)))
        {
            await GetArchiveIntervalsInternal(channelsIds, startTime, endTime);
        }

        return GetArchiveIntervalsFromCache(channelsIds);
    }

    private async Task GetArchiveIntervalsInternal(List<Guid> channelsIds, DateTime startTime, DateTime endTime)
    {
        try
        {
            // Both bounds are cut to midnight, so requests cover whole days; a start of 10:15
            // becomes 00:00 of the same date.
            var archiveIntervals = await _archiveClient.GetArchiveIntervalsAsync(channelsIds, startTime.Date, endTime.Date);
            var archiveIntervalsWithLocalTime = archiveIntervals.Select(interval => interval.ToLocalDateTime()).ToList();
            _archiveIntervalCache.AddIntervals(archiveIntervalsWithLocalTime);
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so the cache stays unchanged and the
            // caller still returns whatever it already held.
            ErrorLogger.ReportException(e, "Ошибка при обработке архивных интервалов");
        }
    }

    private ArchiveDateTimeInterval GetIntervalWithMaxStartTime(List<Guid> channelsIds)
    {
        var intervals = GetArchiveIntervalsFromCache(channelsIds);
        ArchiveDateTimeInterval result = null;
        var maxStartTime = DateTime.MinValue;

        foreach (var interval in intervals)
        {
            // The strict comparison keeps the first interval among those sharing the greatest
            // start time.
            if (interval.StartArchiveDateTime > maxStartTime)
            {
                maxStartTime = interval.StartArchiveDateTime;
                result = interval;
            }
        }

        // The result is discarded unless every requested channel has at least one cached interval.
        if (!channelsIds.All(guid => intervals.Any(interval => interval.ChannelId.Equals(guid))))
            return null;

        return result;
    }

    private ArchiveDateTimeInterval GetIntervalWithMinEndTime(List<Guid> channelsIds)
    {
        var intervals = GetArchiveIntervalsFromCache(channelsIds);
        ArchiveDateTimeInterval result = null;
        var minEndTime = DateTime.MaxValue;

        foreach (var interval in intervals)
        {
            // Because the comparison is non-strict, the last interval among those sharing the
            // smallest end time wins.
            if (interval.EndArchiveDateTime <= minEndTime)
            {
                minEndTime = interval.EndArchiveDateTime;
                result = interval;
            }
        }

        if (!channelsIds.All(guid => intervals.Any(interval => interval.ChannelId.Equals(guid))))
            return null;

        return result;
    }

    private List<ArchiveDateTimeInterval> GetArchiveIntervalsFromCache(List<Guid> channelsIds)
    {
        return _archiveIntervalCache
            .AllIntervals
            .Where(interval => channelsIds.Any(guid => guid.Equals(interval.ChannelId))).ToList();
    }
}
