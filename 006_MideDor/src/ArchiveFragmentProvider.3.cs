/*
 * Lists a device's archive fragments for a time interval. The channel provider supplies the
 * archive track, and the search provider looks up the fragments on that track between the two
 * times.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

//Класс, формирующий список архивных фрагментов устройства
public class ArchiveFragmentProvider : ArchiveProviderBase
{
    private readonly SearchResultPositionProvider _searchProvider;
    private readonly PsiaChannelProvider _channelProvider;

    public ArchiveFragmentProvider(ConnectionParameters conParams) : base(conParams)
    {
        _searchProvider = new SearchResultPositionProvider(ConParams);
        _channelProvider = new PsiaChannelProvider(ConParams, null);
    }

    //Возвращает архивные фрагменты за интервал
    public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        ServiceEndpoint2 track = _channelProvider.GetArchiveTrack();
        List<MideDor.DevCon.PSIA.Archive.PsiaArchiveFragment> archives = _searchProvider.SearchArchiveFragments(track, startTime, endTime, null);
        // The PSIA fragments are copied into a new list typed as the base ArchiveFragment, so
        // callers never hold the search provider's list.
        return new List<ArchiveFragment>(archives);
    }
}
