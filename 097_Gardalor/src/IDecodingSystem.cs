/*
 * Declares the contracts of a per-stream decoding system. A factory builds one from a stream type,
 * a source id, a raw-frame queue limit, a rotation mode and a subscriber. Frames are then
 * enqueued, and the system reports pending counts and per-subscriber state.
 */
using System;
using Gardalor;
using Gardalor.DecodingSystem;
using Gardalor.RealTimeFrameProviding;

interface IDecodingSystem : IQueueWriter<FrameRef>, IDisposable
{
    void EnqueueFrame(FrameRef frame);

    AsyncDistributor GetSubscriberState(DecodingSubscriber subscriber);
    SubscriberStats GetSubscriberStats(DecodingSubscriber subscriber);

    int GetPendingFrameCount();
}

public interface IFrameWriter
{
    /// <summary>
    /// Dispose is declared here instead of by extending IDisposable, so an IFrameWriter cannot be
    /// used directly in a using statement.
    /// </summary>
    void Dispose();

    void EnqueueFrame(FrameRef frame);

    int GetPendingFrameCount();

    AsyncDistributor GetSubscriberState(DecodingSubscriber subscriber);
    SubscriberStats GetSubscriberStats(DecodingSubscriber subscriber);
}

interface IDecodingSystemFactory
{
    IDecodingSystem CreateDecodingSystem(Gardalor.IpDevices.ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, Gardalor.Config.RotationModes rotationMode, DecodingSubscriber subscriber);
}

interface IDecodedFrameHandler
{
    void OnFrameDecoded(DecodedFrameStatus status, DecodedFrameInfo frameInfo);
}
