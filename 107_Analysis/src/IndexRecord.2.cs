/*
 * Holds a list of quick indexes with an object id, a timestamp and a channel id, which are the
 * same fields that IQuickIndex.TryGetIndexes fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.ArchiveChannel;
using Gardalor.Analysis;

internal struct IndexRecord
{
	public List<int> QuickIndexes;
	public Guid ObjectGuid;
	public DateTime TimeStamp;
	public Guid ChannelId;
}
