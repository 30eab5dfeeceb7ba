/*
 * Builds a frame decoding system for one stream type and source id, with a raw-frame queue limit,
 * a rotation mode and a subscriber.
 */
using System;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using QuabeTec.DecodingSystem;

internal interface IDecodingSystemFactory
{
	IFrameDecodingSystem CreateDecodingSystem(ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode, IFrameSubscriber subscriber);
}
