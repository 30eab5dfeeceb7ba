/*
 * Adapts ArchiveFragmentLoader2 to the ArchiveFragmentProvider base, so a fragment query for a
 * range goes straight to one loader built from the same connection parameters.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

class ArchiveFragmentProvider6 : ArchiveFragmentProvider
{
	readonly ArchiveFragmentLoader2 _client;
	
	
	public ArchiveFragmentProvider6(ConnectionParameters conParams) : base(conParams)
	{
		_client = new ArchiveFragmentLoader2(conParams);
	}
	
	
	public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		return _client.QueryArchiveFragments(from, to);
	}
}
