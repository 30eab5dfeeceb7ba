/*
 * Thin wrapper that checks its two dependencies and forwards interval requests to an
 * ArchiveIntervalService built from them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;

public class RemoteArchiveIntervalsService : RemoteServiceBase, IService
{
    private readonly ArchiveIntervalService _archiveIntervalsGetter;

    public RemoteArchiveIntervalsService(IArchiveClient remoteArchiveIntervalsReceiver,
        IServerClient serversFeaturesProvider)
    {
        // The checks run before ArchiveIntervalService is built, so a null argument fails here and
        // names the parameter.
        if (remoteArchiveIntervalsReceiver == null)
        {
            throw new ArgumentNullException(nameof(remoteArchiveIntervalsReceiver));
        }

        if (serversFeaturesProvider == null)
        {
            throw new ArgumentNullException(nameof(serversFeaturesProvider));
        }

        _archiveIntervalsGetter = new ArchiveIntervalService(remoteArchiveIntervalsReceiver, serversFeaturesProvider);
    }

    /// <summary>
    /// Returns exactly what GetIntervalsAsync yields. This method does no merging or filtering of
    /// its own.
    /// </summary>
    public async Task<List<ArchiveDateTimeInterval>> GetArchiveIntervalsAsync(List<Guid> channelsGuids, DateTime startDateInterval, DateTime endDateInterval)
    {
        var mergedIntervals = await _archiveIntervalsGetter
            .GetIntervalsAsync(channelsGuids, startDateInterval, endDateInterval);

        return mergedIntervals;
    }
}
