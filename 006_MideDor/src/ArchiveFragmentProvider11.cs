/*
 * Supplies archive fragments for a time range by running the paged device file query and keeping
 * only each file's start and end, already in UTC. File names are dropped, and query errors pass
 * through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFragmentProvider11 : ArchiveFragmentProvider
{
    public ArchiveFragmentProvider11(ConnectionParameters conParams)
        : base(conParams)
    {
        _fileQuery = new ArchiveFileQuery(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        var archiveFiles = _fileQuery.QueryArchiveFiles(start, end);
        var fragments = archiveFiles
            .Select(file => new ArchiveFragment(file.StartTime, file.EndTime))
            .ToList();
        return fragments;
    }

    private readonly ArchiveFileQuery _fileQuery;
}
