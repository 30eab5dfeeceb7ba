/*
 * A factory that builds an IFrameQueue from a stream type, a source Guid, a queue limit, a
 * rotation mode and a subscriber.
 */
using System;
using Gardalor;

using Gardalor.Config;
using Gardalor.IpDevices;

internal interface IDecodingSystemFactory
{
    IFrameQueue CreateDecodingSystem(ChannelStreamTypes streamType, Guid srcId, Int32 maxRawFramesInQueue, RotationModes rotationMode, ConsumerRequest subscriber);
}
