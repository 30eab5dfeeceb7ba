/*
 * Supplies archive fragments for a device by passing each requested time range to a
 * MediaFileFinder that the constructor builds from the same connection parameters.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

internal class DvrArchiveProvider : ArchiveFragmentProvider
{
    readonly MediaFileFinder _mediaFileFinder;

    public DvrArchiveProvider(ConnectionParameters conParams) : base(conParams)
    {
        _mediaFileFinder = new MediaFileFinder(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return _mediaFileFinder.FindArchiveFragments(startTime, endTime);
    }
}
