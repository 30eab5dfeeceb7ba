/*
 * Groups report buckets by zone id. It creates an empty ReportResult the first time a zone gets a
 * bucket and appends later buckets in arrival order.
 */
using System;
using System.Collections.Generic;

internal sealed class ShelfReadingStore
{
	public ShelfReadingStore()
	{
		ZoneSeries = new Dictionary<Guid, ReportResult>();
	}

	public Dictionary<Guid, ReportResult> ZoneSeries { get; private set; }

	public void AddReportItem(Guid zoneId, ReportBucket bucket)
	{
		if (!ZoneSeries.ContainsKey(zoneId))
		{
			ZoneSeries.Add(zoneId, new ReportResult());
		}

		ZoneSeries[zoneId].Items.Add(bucket);
	}
}
