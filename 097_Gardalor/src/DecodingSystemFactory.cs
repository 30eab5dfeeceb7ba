/*
 * Creates one AsyncDecodingSystem for each request, passing on the decoder factory and channel
 * config reader given at construction and choosing video-card decoding from the subscriber's
 * render parameters.
 */
using Gardalor.Config;
using Gardalor.IpDevices;
using System;

internal class DecodingSystemFactory : IDecodingSystemFactory
{
    public DecodingSystemFactory(IDecoderFactory decodersFactory, IChannelsConfigReader channelsConfigReader)
    {
        if (decodersFactory == null)
            throw new ArgumentNullException(nameof(decodersFactory));
        if (channelsConfigReader == null)
            throw new ArgumentNullException(nameof(channelsConfigReader));
        _decodersFactory = decodersFactory;
        _channelsConfigReader = channelsConfigReader;
    }

    public IFrameDecodingSystem CreateDecodingSystem(ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode, IFrameSubscriber subscriber)
    {
        // subscriber and its VideoRenderParams must be non-null, since both are dereferenced here.
        bool isShouldVideoCardDecodingRun = subscriber.VideoRenderParams.IsUseVideoCardDecoding;
        return new AsyncDecodingSystem(_decodersFactory, _channelsConfigReader, streamType, srcId, maxRawFramesInQueue, isShouldVideoCardDecodingRun);
    }

    private readonly IDecoderFactory _decodersFactory;
    private readonly IChannelsConfigReader _channelsConfigReader;
}
