/*
 * Answers archive fragment queries with the same schedule-based plan as the playback stream,
 * reading the schedule from the first substream's extra parameters, so the array must not be
 * empty.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

class SubStreamArchiveProvider : ArchiveFragmentProviderBase
{
    private readonly SubStreamParameters[] _subParameters;

    public SubStreamArchiveProvider(ConnectionParameters conParams, SubStreamParameters[] subParameters)
        : base(conParams)
    {
        _subParameters = subParameters;
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        return ArchiveFragmentPlanner.BuildArchiveFragments(from, to, _subParameters[0].AdditionalParams);
    }
}
