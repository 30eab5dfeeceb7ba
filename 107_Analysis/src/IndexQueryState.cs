/*
 * Holds the four ref values of IIndexBuffer.TryGetIndexes together in one struct.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

internal struct IndexQueryState
{
	public List<int> QuickIndexes;
	public Guid ObjectGuid;
	public DateTime TimeStamp;
	public Guid ChannelId;
}
