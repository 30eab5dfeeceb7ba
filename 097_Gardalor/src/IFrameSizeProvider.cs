/*
 * Declares a contract that returns the frame size for a channel stream key.
 */
using Gardalor;

public interface IFrameSizeProvider
{
    Int32Size GetFrameSize(ChannelStreamKey channelKey);
}
