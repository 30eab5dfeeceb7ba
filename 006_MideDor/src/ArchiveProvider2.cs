/*
 * Supplies archive fragments for a time range by passing each request to a LazyArchiveLoader built
 * from the connection parameters, which picks and caches its reader on first use.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

public class ArchiveProvider2 : ArchiveFragmentProvider
{
	private readonly LazyArchiveLoader _archiveLoader;

	public ArchiveProvider2(ConnectionParameters conParams)
		: base(conParams)
	{
		this._archiveLoader = new LazyArchiveLoader(ConParams);
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc)
	{
		return this._archiveLoader.GetArchiveFragments(startTimeUtc, endTimeUtc);
	}
}
