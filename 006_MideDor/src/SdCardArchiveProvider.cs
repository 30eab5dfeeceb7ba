/*
 * Exposes the SD card recordings as archive fragments by asking its reader for every record in the
 * range and keeping only each record's start and end.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

internal class SdCardArchiveProvider : ArchiveProviderBase {
	private readonly SdCardArchiveReader reader;

	public SdCardArchiveProvider(ConnectionParameters conParams) : base(conParams) {
		reader = new SdCardArchiveReader(conParams);
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime startDateTimeUtc, DateTime endDateTimeUtc) {
		var result = new List<ArchiveFragment>();

		// int.MaxValue removes the count limit. The order is ascending because this class never
		// sets the reader's descending flag.
		foreach ( ArchiveRecord record in reader.ListFragments(startDateTimeUtc, endDateTimeUtc, int.MaxValue) ) {
			var item = new ArchiveFragment(record.GetStart(), record.GetEnd());
			result.Add(item);
		}
		return result;
	}
}
