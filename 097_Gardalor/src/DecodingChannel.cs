/*
 * Immutable description of one decoding channel: its stream type, channel id, rotation mode and
 * the frame subscriber attached to it.
 */
using System;
using Gardalor.Config;
using Gardalor.IpDevices;

internal class DecodingChannel
{
  public ChannelStreamTypes StreamType { get; }
  public Guid ChannelId { get; }
  public RotationModes RotationMode { get; }

  public IFrameSubscriber DecodingSubscriber { get; }

  public DecodingChannel(ChannelStreamTypes streamType, Guid channelId, RotationModes rotationMode,
    IFrameSubscriber decodingSubscriber)
  {
    StreamType = streamType;
    ChannelId = channelId;
    RotationMode = rotationMode;
    DecodingSubscriber = decodingSubscriber;
  }
}
