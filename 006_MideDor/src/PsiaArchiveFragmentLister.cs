/// <summary>
/// Lists archive fragments for a time range. It builds a PsiaClient from the connection parameters,
/// finds the track for the configured channel, then hands the range to a PositionSearchTrack for
/// that track's id, with null as the third argument.
/// </summary>
public class PsiaArchiveFragmentLister : ArchiveFragmentProvider
{
    public PsiaArchiveFragmentLister(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
    }

    public override System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime b, System.DateTime c)
    {
        var ep = new PsiaClient(ConParams);
        var track = ep.GetTrackByChannel(ConParams.ChannelNum);
        var clientContainer = new PositionSearchTrack(ConParams, track.TrackId);
        return clientContainer.GetArchiveFragments(b, c, null);
    }
}
