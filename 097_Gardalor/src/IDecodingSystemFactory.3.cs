/*
 * Builds an IDecodingSystem for one stream type and source Guid, given a raw-frame queue limit, a
 * rotation mode and a subscriber.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.Config;
using System;

internal interface IDecodingSystemFactory
{
    IDecodingSystem CreateDecodingSystem(ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode, ChannelSubscriber subscriber);
}
