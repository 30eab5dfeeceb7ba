/*
 * Groups one object's list of indexes with its id, timestamp and channel.
 */
using System;
using System.Collections.Generic;

internal struct IndexRecord
{
	public List<int> Indexes;
	public Guid ObjectId;
	public DateTime TimeStamp;
	public Guid ChannelId;
}
