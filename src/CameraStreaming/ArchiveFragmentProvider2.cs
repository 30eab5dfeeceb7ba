/*
 * Reports the archive's recorded time spans for a window by asking a file searcher for the archive
 * files in that window and turning each file's start and end times into an ArchiveFragment.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using System;
using System.Collections.Generic;

namespace CameraStreaming
{
	internal class ArchiveFragmentProvider2 : StreamHelpers.ArchiveProviderBase
	{
		private readonly ArchiveFileSearcher fileSearcher;

		public ArchiveFragmentProvider2(ConnectionParameters config)
			: base(config)
		{
			fileSearcher = new ArchiveFileSearcher(config);
		}
		public override List<ArchiveFragment> GetFragments(DateTime from, DateTime to)
		{
			List<StreamHelpers.ArchiveFileInfo> list = fileSearcher.FindFiles(from, to);
			List<ArchiveFragment> list2 = new List<ArchiveFragment>();
			// One fragment per file, in the order FindFiles returns them, so no files gives an
			// empty list.
			foreach (StreamHelpers.ArchiveFileInfo item in list)
			{
				list2.Add(new ArchiveFragment(item.GetStartTime(), item.GetEndTime()));
			}
			return list2;
		}
	}
}
