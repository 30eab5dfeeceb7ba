/*
 * Supplies archive fragments for a time window by handing the request to a record searcher built
 * from the same connection parameters.
 */
using Basic;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;

namespace CameraStreaming
{
	class ArchiveFragmentReader : StreamHelpers.ArchiveProviderBase
	{
		private readonly ArchiveRecordSearcher recordSearcher;

		public ArchiveFragmentReader(ConnectionParameters config)
			: base(config)
		{
			recordSearcher = new ArchiveRecordSearcher(config);
		}

		public override List<ArchiveFragment> GetFragments(DateTime from, DateTime to)
		{
			// The searcher's list is returned as it comes, with no filtering or sorting here.
			return recordSearcher.SearchFragments(from, to);
		}
	}
}
