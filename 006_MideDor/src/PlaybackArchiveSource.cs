/*
 * Archive provider that delegates fragment listing to PlaybackSubStream.GetArchiveFragments,
 * passing its connection parameters and the requested range unchanged.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;

public class PlaybackArchiveSource : ArchiveProviderBase
{
    public PlaybackArchiveSource
        (ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override List<ArchiveFragment> ListArchiveFragments(System.DateTime startTime, System.DateTime endTime)
    {
        return PlaybackSubStream.GetArchiveFragments(this.ConParams, startTime, endTime);
    }
}
