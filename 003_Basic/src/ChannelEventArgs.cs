/*
 * Wraps a device event together with the index of the channel it came from, so one handler can
 * tell several channels apart.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;

public class ChannelEventArgs : NewEventEventArgs
{
    private int channelIndex;

    public int ChannelIndex
    {
        get
        {
            return this.channelIndex;
        }
        private set
        {
            this.channelIndex = value;
        }
    }

    public ChannelEventArgs(int channelIndex, IpDeviceEvent deviceEvent)
        : base(deviceEvent)
    {
        ChannelIndex = channelIndex;
    }
}
