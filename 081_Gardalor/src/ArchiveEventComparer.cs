/*
 * Two archive events are equal when both have a raw event with matching channel id and event time;
 * any null event or raw event is never equal, even to itself, and hashes to zero.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

class ArchiveEventComparer : IEqualityComparer<IArchiveEvent>
{
	public bool Equals(IArchiveEvent x, IArchiveEvent y)
	{
		if (x == null || y == null)
		{
			return false;
		}
		if (x.RawEvent == null || y.RawEvent == null)
		{
			return false;
		}
		return x.ChannelId == y.ChannelId && x.RawEvent.EventTime == y.RawEvent.EventTime;
	}

	public int GetHashCode(IArchiveEvent archiveEvent)
	{
		if (archiveEvent == null)
		{
			return 0;
		}
		if (archiveEvent.RawEvent == null)
		{
			return 0;
		}
		int channelHash = archiveEvent.ChannelId.GetHashCode();
		int timeHash = archiveEvent.RawEvent.EventTime.GetHashCode();
		return channelHash ^ timeHash;
	}
}
