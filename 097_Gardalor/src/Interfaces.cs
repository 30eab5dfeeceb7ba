/*
 * Declares two internal contracts: a factory building a decoding system from stream type, source
 * id, raw-frame queue limit, rotation and subscriber, and a manager that creates, finds and
 * removes channels by ChannelId.
 */
using System;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.Log;
using Gardalor.RealTimeFrameProviding;

internal interface IDecodingSystemFactory
{
    IDecodingSystem CreateDecodingSystem(ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode, IChannelSubscriber subscriber);
}

internal interface IChannelManager
{
    IChannel CreateAndAddChannel(SubscriptionParameters subscriptionParameters, IRawFramesProvider rawFrameReader);

    IChannel GetChannel(ChannelId id);

    void RemoveChannel(ChannelId id);
}
