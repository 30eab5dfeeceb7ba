/*
 * Archive stream that gets its fragment lists from a LazyArchiveLoader, so the choice between the
 * record-search reader and the legacy reader happens on the first fragment request, not at
 * construction.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

public class LazyArchiveStream : ArchiveStreamBase4
{
	private readonly LazyArchiveLoader _archiveLoader;

	public LazyArchiveStream(ConnectionParameters conParams, 
        ArchiveSubStreamParameters archiveSubParams) 
		: base(conParams, archiveSubParams)
	{
		_archiveLoader = 
            new LazyArchiveLoader(base.ConParams);
	}

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc)
	{
		return this._archiveLoader.GetArchiveFragments(startTimeUtc, endTimeUtc);
	}
}
