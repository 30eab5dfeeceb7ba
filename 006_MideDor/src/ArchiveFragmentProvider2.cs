/*
 * Answers archive-fragment queries by passing the requested range, together with the additional
 * parameters of the first sub-stream, to ArchiveFragmentCalculator.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFragmentProvider2 : ArchiveFragmentProvider
{
    private readonly SubStreamParameters[] _subParameters;

    public ArchiveFragmentProvider2(ConnectionParameters conParams, SubStreamParameters[] subParameters)
        : base(conParams)
    {
        this._subParameters = subParameters;
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime beginArchive, DateTime endArchive)
    {
        // Only element 0 is read, so any other sub-stream's settings are ignored and an empty
        // array throws IndexOutOfRangeException.
        return ArchiveFragmentCalculator.GetArchiveFragments(beginArchive, endArchive, this._subParameters[0].AdditionalParams);
    }
}
