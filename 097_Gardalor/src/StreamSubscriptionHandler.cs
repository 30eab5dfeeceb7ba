/*
 * Callback taking a channel stream type and a subscriber's id.
 */
using System;
using Gardalor.IpDevices;

public delegate void StreamSubscriptionHandler(ChannelStreamTypes channelStreamType, Guid subscriberId);
