/*
 * Adapts ArchiveQuery to the ArchiveFragmentProvider base, forwarding each fragment request for a
 * UTC window to an ArchiveQuery built from the same connection parameters.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveSource : ArchiveFragmentProvider
{
	private readonly ArchiveQuery _archiveQuery;
	public ArchiveSource(ConnectionParameters conParams) : base(conParams)
	{
		_archiveQuery = new ArchiveQuery(conParams);
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
	{
		return _archiveQuery.GetArchiveFragments(startUtc, endUtc);
	}
}
