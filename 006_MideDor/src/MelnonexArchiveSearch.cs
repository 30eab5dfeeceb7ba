/*
 * Supplies archive fragments for a time range by handing the request to a MediaFileFinder, which
 * the constructor builds from the same connection parameters.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

internal class MelnonexArchiveSearch : ArchiveFragmentProviderBase
{
    private readonly MediaFileFinder _mediaFileFinder;

    public MelnonexArchiveSearch(ConnectionParameters conParams)
        : base(conParams)
    {
        _mediaFileFinder = new MediaFileFinder(conParams);
    }

    public override List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // The finder's list is returned unchanged.
        var fragments = _mediaFileFinder.FindArchiveFragments(startTime, endTime);
        return (fragments);
    }
}
