/*
 * Chooses an archive fragment reader on the first request and reuses it afterwards. The
 * record-search reader is tried first, and if creating or probing it throws, the legacy reader is
 * used. If the legacy probe also fails, the exception escapes and no reader is cached, so the next
 * call tries again.
 */
using Gardalor.IpDevices.Storage.Archive;
using LegacyArchiveFragmentReader = RecordsUrlBuilder;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

internal class LazyArchiveLoader
{
	public LazyArchiveLoader(ConnectionParameters conParams)
	{
		this._conParams = conParams;
	}

	public List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc)
	{
		if (this._reader == null)
		{
			this._reader = this.CreateReader();
		}

		return this._reader.GetArchiveFragments(startTimeUtc, endTimeUtc);
	}

	private ArchiveFragmentReader3 CreateReader()
	{
		try
		{
			RecordSearchArchive recordSearchReader = new RecordSearchArchive(this._conParams);
			ProbeReader(recordSearchReader);
			return recordSearchReader;
		}
		catch (Exception)
		{
			LegacyArchiveFragmentReader legacyReader = new LegacyArchiveFragmentReader(this._conParams);
			ProbeReader(legacyReader);
			return legacyReader;
		}
	}

	#region Archive api
	private static void ProbeReader(ArchiveFragmentReader3 reader)
	{
		// The probe asks for the last day of fragments and discards them; only whether it throws
		// matters.
		DateTime utcNow = DateTime.UtcNow;
		DateTime startTime = utcNow.AddDays(-1);

		reader.GetArchiveFragments(startTime, utcNow);
	}
	#endregion

	#region Members
	readonly ConnectionParameters _conParams;
	ArchiveFragmentReader3 _reader;
	#endregion
}
