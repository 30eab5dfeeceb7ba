/*
 * Finds archive fragments for a date range by first fetching the channel header from a
 * DynamicChannelService and then passing it to an ArchiveSearchBase search.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.PSIA.Archive;


internal class HybridArchiveSource : ArchiveFragmentProvider
{
    private readonly ArchiveSearchBase _archiveSearch;
    private readonly DynamicChannelService _channelService;

    public HybridArchiveSource(ConnectionParameters conParams) : base(conParams)
    {
        _archiveSearch = new ArchiveSearchBase(ConParams, null);
        _channelService = new DynamicChannelService(ConParams, null);
    }

    public override List<ArchiveFragment> GetArchiveFragments(System.DateTime currentDate, System.DateTime endDate)
    {
        var channelHeader = _channelService.GetChannelHeader();
        var archiveFragments = _archiveSearch.GetArchiveFragments(channelHeader, currentDate, endDate, null);
        // The search result is copied into a new list, so callers get a List whatever collection
        // type the search returns.
        return new List<ArchiveFragment>(archiveFragments);
    }
}
