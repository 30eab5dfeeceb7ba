/*
 * Callback type that receives a channel stream type and a subscriber's Guid.
 */
using System;

public delegate void ChannelStreamHandler(Gardalor.IpDevices.ChannelStreamTypes channelStreamType, Guid subscriberId);
