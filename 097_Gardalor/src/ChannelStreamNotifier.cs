/*
 * Callback type with the same parameters as ChannelStreamHandler, but a separate delegate type
 * that does not convert implicitly to it.
 */
using System;
using Gardalor.IpDevices;

public delegate void
    ChannelStreamNotifier(ChannelStreamTypes channelStreamType,
        Guid
            subscriberId);
