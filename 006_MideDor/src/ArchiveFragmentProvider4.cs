/*
 * Supplies archive fragments for a time range by handing each request to a fresh
 * ArchiveFragmentSearch built from the inherited connection parameters, so no search state or HTTP
 * client is kept between calls.
 */
using System;
using System.Collections.Generic;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFragmentProvider4 : ArchiveFragmentProvider
{
    #region Constructors and Destructors

    public ArchiveFragmentProvider4(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    #endregion

    #region Public Methods and Operators

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startDate, DateTime endDate)
    {
        var fragmentSearch = new ArchiveFragmentSearch(this.ConParams);
        List<ArchiveFragment> archiveFragments = fragmentSearch.SearchFragments(startDate, endDate);
        return archiveFragments;
    }

    #endregion
}
