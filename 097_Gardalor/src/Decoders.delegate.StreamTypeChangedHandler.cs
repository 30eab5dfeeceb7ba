/*
 * Event handler type; IFrameDecodingSystem raises SubscriberUnsubscribed with it, passing stream
 * type and subscriber Guid.
 */
using System;

using Gardalor.IpDevices;

public delegate void StreamTypeChangedHandler(ChannelStreamTypes channelStreamType, Guid subscriberId);
