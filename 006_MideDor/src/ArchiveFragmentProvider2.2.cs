/*
 * Provides archive fragment lists for a time range by passing the stored connection parameters and
 * the range straight to ArchivePlaybackProvider.GetArchiveFragments, instead of the base class's
 * own lookup.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

using Basic;
using Basic.Net;
using Basic.Structures;

using Checks = Basic.Checks.Check;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage;
using Gardalor.IpDevices.Devices;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices.Storage.FragmentArchives;

public class ArchiveFragmentProvider2 : ArchiveFragmentProvider
{
	public ArchiveFragmentProvider2(ConnectionParameters conParams)
		: base(conParams)
	{

	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime begin, DateTime end)
	{
		// The begin and end values go through unchanged, so any range checks happen in
		// ArchivePlaybackProvider.
		return ArchivePlaybackProvider.GetArchiveFragments(ConParams, begin, end);
	}
}
