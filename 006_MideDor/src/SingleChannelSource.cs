/*
 * Archive client that always reports channel 1 to its base class.
 */
using Gardalor.RealTimeFrameProviding;

internal class SingleChannelSource
    : MelnonexArchiveClient
{
    public SingleChannelSource(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    protected override int GetChannelNumber()
    {
        return 1;
    }
}
