/*
 * Carries a raw frame and its stream type, as the base arguments do, plus the index of the
 * producing channel, which is set only by the constructor.
 */
using Gardalor.Frames;
using Gardalor.IpDevices;

public class ChannelRawFrameEventArgs : NewRawFrameEventArgs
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

    public ChannelRawFrameEventArgs(int channelIndex, ChannelStreamTypes streamType, RawFrame frame) : base(streamType, frame)
    {
        this.ChannelIndex = channelIndex;
    }
}
