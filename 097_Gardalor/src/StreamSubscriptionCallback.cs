/*
 * Delegate that takes a channel stream type and a subscriber Guid and returns nothing, with the
 * same shape as StreamSubscriptionHandler.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public delegate void StreamSubscriptionCallback(ChannelStreamTypes channelStreamType, Guid subscriberId);
