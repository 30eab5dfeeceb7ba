/*
 * Answers archive fragment queries by passing the time range to a MediaFileFinder built from the
 * same connection parameters. Each query runs a full search session on the device.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class DynacolorArchiveProvider : ArchiveFragmentProviderBase
{
	readonly MediaFileFinder mediaFileFinder;

	public DynacolorArchiveProvider(ConnectionParameters conParams)
		: base(conParams)
	{
		mediaFileFinder =
			new MediaFileFinder(conParams);
	}

	public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		return mediaFileFinder.FindArchiveFragments(from, to);
	}
}
