/*
 * Describes a stream by id, activity, kind and timestamp, and has a TryRefresh call. The file also
 * declares a handler delegate that takes a stream type and a subscriber Guid.
 */
using System;
using Gardalor.IpDevices;

public interface IStreamDescriptor
{
    Guid StreamId { get; }
    bool IsActive { get; }
    StreamKind Kind { get; }
    double Timestamp { get; }
    bool TryRefresh();

}
public delegate void StreamSubscriptionHandler(ChannelStreamTypes channelStreamType, Guid subscriberId);
