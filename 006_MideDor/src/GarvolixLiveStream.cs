/*
 * Live fragment provider that reads through a SingleChannelSource, which always names channel 1.
 */
using Gardalor.RealTimeFrameProviding;

internal class GarvolixLiveStream : MelnonexArchiveFragmentProvider
{
    public GarvolixLiveStream(ConnectionParameters conParams) : base(conParams)
    {
        archiveClient = new SingleChannelSource(ConParams);
    }

}
