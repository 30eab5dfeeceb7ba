/*
 * An analog camera stream whose frames come from a DynamicChannelService built on the same
 * connection parameters.
 */
using Gardalor.RealTimeFrameProviding;

internal class DynamicChannelSubStream : AnalogCameraStream
{
    public DynamicChannelSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override StreamingChannelProvider CreateFrameProvider()
    {
        return new DynamicChannelService(conParams, null);
    }
}
