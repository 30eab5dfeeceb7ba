/*
 * Builds a decoding queue writer for one stream type, source id, raw-frame queue limit, rotation
 * mode and subscriber.
 */
using System;

internal interface IDecodingSystemFactory
{
    IDecodingQueueWriter CreateDecodingSystem(Gardalor.IpDevices.ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, Gardalor.Config.RotationModes rotationMode, ISubscriber subscriber);
}
