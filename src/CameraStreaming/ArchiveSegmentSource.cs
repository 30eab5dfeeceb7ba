/*
 * Feeds the segment source base with archive files and readers: it lists files from a given start
 * time up to the current moment, and opens each file through an HTTP reader by its file name, with
 * a fixed 60-second interval.
 */
using Gardalor.RealTimeFrameProviding;
using Basic;
using System;
using System.Collections.Generic;

namespace CameraStreaming
{
	internal class ArchiveSegmentSource : StreamHelpers.SegmentSourceBase
	{
		private readonly ConnectionParameters config;

		public ArchiveSegmentSource(ConnectionParameters config)
		{
			this.config = config;
		}

		protected override int GetIntervalSeconds()
		{
			return 60;
		}

		protected override StreamHelpers.FragmentReaderBase CreateFragmentReader(StreamHelpers.ArchiveFileInfo file)
		{
			return new StreamHelpers.HttpFragmentReader(config, file.GetFileName());
		}

		protected override List<StreamHelpers.ArchiveFileInfo> FindFragments(DateTime fromTime)
		{
			// A new searcher is built on each call, and the window ends at the local clock at the
			// moment of the call, so each call can pick up files recorded since the last one.
			ArchiveFileSearcher searcher = new ArchiveFileSearcher(config);
			return searcher.FindFiles(fromTime, DateTime.Now);
		}
	}
}
