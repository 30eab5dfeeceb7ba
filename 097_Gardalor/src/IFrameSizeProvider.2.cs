/*
 * Returns the frame size that applies to a given stream descriptor.
 */
using Gardalor;

public interface IFrameSizeProvider
{
    FrameSize GetFrameSize(StreamDescriptor descriptor);
}
