/*
 * Delegate type for callbacks that receive a channel stream type and a subscriber Guid.
 */
using System;

using Gardalor.IpDevices;

    public delegate void ChannelStreamHandler(ChannelStreamTypes channelStreamType, Guid subscriberId);
