/*
 * Callback shape taking a channel stream type and a subscriber Guid.
 */
using System;

using Gardalor.IpDevices;

public delegate void StreamSubscriberCallback(ChannelStreamTypes channelStreamType, Guid subscriberId);
